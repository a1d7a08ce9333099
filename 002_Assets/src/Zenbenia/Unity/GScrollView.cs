/*
 * Lays out a vertical scrolling list and drives it each frame. Two parallel lists hold the rows
 * and their layout records at matching indexes; every add, remove and clear changes both together.
 * Layout turns row order into top offsets and the total content height, ApplyPositions converts
 * those into SetPos calls using the scroll position, and CheckViewArea fires enter and leave
 * callbacks on transitions only. Update relayouts every frame, then applies overscroll return or
 * inertia unless a drag arrived this frame, then pushes positions, view changes and the scroll
 * bar. Refresh, ResetPosition and Focus do the same work immediately outside Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// 縦スクロールのリスト。
    /// 行 (IGScrollItem) を自分の子にして、セル (CellWidth x CellHeight) の格子に
    /// 左上から ColumnPerRow 個ずつ並べる。GScrollItemFreeSize の行は 1 行を占め、縦の大きさは size。
    /// 行の位置は IGScrollItem.SetPos で渡す (原点は自分の左上、下が負)。
    /// 表示範囲 (AreaWidth x AreaHeight) に入った行には OnViewArea、出た行には OnViewAreaOut を呼ぶ。
    /// ドラッグでスクロールし、離すと慣性で進み、端を越えていれば戻る。
    /// </summary>
    public class GScrollView : GMonoBehaviour
    {
        // 端を越えた時に戻る速さ (1 フレームに残りの何割を戻すか)
        const float RETURN_RATE_DEFAULT = 0.25f;

        /// <summary>
        /// 表示範囲の横幅
        /// </summary>
        public int AreaWidth = 1024;

        /// <summary>
        /// 表示範囲の縦幅
        /// </summary>
        public int AreaHeight = 576;

        /// <summary>
        /// セルの横幅
        /// </summary>
        public int CellWidth = 100;

        /// <summary>
        /// セルの縦幅
        /// </summary>
        public int CellHeight = 100;

        /// <summary>
        /// セルの左端から行を置く位置までのずれ
        /// </summary>
        public float CellPaddingX = 0;

        /// <summary>
        /// セルの上端から行を置く位置までのずれ (下が負)
        /// </summary>
        public float CellPaddingY = 0;

        // 1 行あたりのセル数 (0 なら AreaWidth / CellWidth)
        private int _column_per_row = 0;

        /// <summary>
        /// 1 行あたりのセル数。指定しなければ表示範囲の横幅に入るだけ。
        /// </summary>
        public int ColumnPerRow
        {
            get
            {
                // An explicit positive value wins; zero or negative falls back to what fits, e.g.
                // 1024 / 100 gives 10 cells, and a cell wider than the area still gives 1.
                if (_column_per_row > 0)
                {
                    return _column_per_row;
                }
                // A non-positive CellWidth would divide by zero, so it is treated as one column.
                return CellWidth > 0 ? Math.Max(1, AreaWidth / CellWidth) : 1;
            }
            set
            {
                _column_per_row = value;
            }
        }

        /// <summary>
        /// ドラッグでスクロールするか
        /// </summary>
        public bool isTouchToScroll { get; set; } = true;

        /// <summary>
        /// スクロールバー (無くてもよい)
        /// </summary>
        public IGScrollbar scroll_bar { get; set; }

        // 行の配置
        private class LineInfo
        {
            /// <summary>
            /// The row this record lays out; its index matches the row's index in _lines.
            /// </summary>
            public IGScrollItem line;
            public float x;
            /// <summary>
            /// Distance from the content top down to the row's cell, positive downward; set by
            /// Layout.
            /// </summary>
            public float top;
            /// <summary>
            /// Extra vertical shift added to the row's position after the scroll offset; negative
            /// moves the row down.
            /// </summary>
            public float offset_y;
            /// <summary>
            /// Height used for the visible-range test; zero for a destroyed row.
            /// </summary>
            public float height;
            /// <summary>
            /// NaN never equals anything, so the first ApplyPositions always calls SetPos for a new
            /// row.
            /// </summary>
            public float last_x = float.NaN;
            public float last_y = float.NaN;
            /// <summary>
            /// Starts false, so the first visibility check that finds the row on screen calls
            /// OnViewArea.
            /// </summary>
            public bool isInView;

            public LineInfo(IGScrollItem line)
            {
                this.line = line;
            }
        }

        /// <summary>
        /// _lines and _infos must stay the same length with matching indexes, because lookups find
        /// a row in _lines and read its record from _infos by that index.
        /// </summary>
        private List<IGScrollItem> _lines = new List<IGScrollItem>();
        private List<LineInfo> _infos = new List<LineInfo>();

        // 中身全体の縦の大きさ
        private float _content_height = 0;

        // スクロール位置 (0 が先頭、下へ進むほど大きい)
        private float _current_position = 0;

        // 端を越えた時に戻る速さ
        private float _return_rate = RETURN_RATE_DEFAULT;

        // 最後にドラッグされたフレーム
        private int _frame_last_drag = -1;

        // スクロールバーに最後に渡した値
        private float _last_bar_rate = float.NaN;
        /// <summary>
        /// Starts as NaN so the first RefreshScrollBar always sends both values to the bar.
        /// </summary>
        private float _last_bar_pos = float.NaN;

        /// <summary>
        /// 行の一覧
        /// </summary>
        public List<IGScrollItem> lines
        {
            get
            {
                return _lines;
            }
        }

        /// <summary>
        /// 行の数
        /// </summary>
        public int CountLine
        {
            get
            {
                return _lines.Count;
            }
        }

        /// <summary>
        /// スクロール位置 (0 が先頭)。範囲外に置くと Update で範囲内へ戻っていく。
        /// </summary>
        public float current_position
        {
            get
            {
                return _current_position;
            }
            set
            {
                _current_position = value;
            }
        }

        /// <summary>
        /// スクロール位置の最大
        /// </summary>
        private float position_max
        {
            get
            {
                // Content shorter than the area gives 0, so such a list cannot scroll; e.g.
                // content 1000 and area 576 give 424.
                return Math.Max(0f, _content_height - AreaHeight);
            }
        }

        public override void Awake()
        {
            base.Awake();
            // The drag area is sized from AreaWidth and AreaHeight at this point; SetDragArea must
            // be called again if they change later.
            SetDragArea();
        }

        /// <summary>
        /// ドラッグを受ける範囲を表示範囲に合わせる
        /// </summary>
        public void SetDragArea()
        {
            areaGDrag = new GScreenArea(AreaWidth, AreaHeight, 0, 0);
        }

        #region lines

        /// <summary>
        /// 行を追加する (自分の子にする)
        /// </summary>
        public IGScrollItem AddLine(IGScrollItem line, bool isRefresh = true)
        {
            // Both lists get the new entry in the same step to keep their indexes paired.
            _lines.Add(line);
            _infos.Add(new LineInfo(line));

            Component c = line as Component;
            // Rows that are not Components cannot be reparented and are only tracked; rows already
            // under this view are not reparented again, so their local transform is not reset.
            if (c != null && c.transform.parent != transform)
            {
                GUnity.AddChildTo(c.gameObject, gameObject);
            }

            // When adding many rows, pass false and call Refresh once at the end to avoid a full
            // layout per row.
            if (isRefresh)
            {
                Refresh();
            }
            return line;
        }

        /// <summary>
        /// GameObject を、大きさを指定した 1 行として追加する
        /// </summary>
        public void AddLineFreeSize(GameObject go, float f_size, float f_paddingX = 0, float f_paddingY = 0, bool isRefresh = true)
        {
            // An existing size component is reused so repeated calls on the same GameObject do not
            // stack components.
            GScrollItemFreeSize line = go.GetComponent<GScrollItemFreeSize>();
            if (line == null)
            {
                line = go.AddComponent<GScrollItemFreeSize>();
            }
            // The size and padding are set before AddLine so the layout it triggers already sees
            // them.
            line.size = f_size;
            line.paddingX = f_paddingX;
            line.paddingY = f_paddingY;

            AddLine(line, isRefresh);
        }

        /// <summary>
        /// 行を外す。isDispose なら行も破棄する。
        /// </summary>
        public void RemoveLine(IGScrollItem line, bool isRefresh = true, bool isDispose = true)
        {
            int idx = _lines.IndexOf(line);
            // A row that is not in the list is ignored, including a second removal of the same
            // row.
            if (idx < 0)
            {
                return;
            }

            _lines.RemoveAt(idx);
            _infos.RemoveAt(idx);

            if (isDispose)
            {
                // No EventManager is passed here, unlike ClearLines.
                DisposeLine(line, null);
            }

            if (isRefresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// 全ての行を破棄する
        /// </summary>
        public void ClearLines(EventManager evtm = null)
        {
            // Rows are disposed from the end; the lists are only emptied after the loop, so
            // disposal cannot shift indexes in use.
            for (int i = _lines.Count - 1; i >= 0; i--)
            {
                DisposeLine(_lines[i], evtm);
            }
            _lines.Clear();
            _infos.Clear();
            // No Refresh happens here and the scroll position is kept, so if it was past zero
            // Update eases it back to the start.
            _content_height = 0;
        }

        private void DisposeLine(IGScrollItem line, EventManager evtm)
        {
            // A row that is an IEventDispatcher is handed to its own Dispose and is not destroyed
            // here; other Component rows have their GameObject destroyed, and anything else is
            // only dropped.
            if (line is IEventDispatcher)
            {
                ((IEventDispatcher)line).Dispose(evtm);
                return;
            }

            Component c = line as Component;
            if (c != null)
            {
                Destroy(c.gameObject);
            }
        }

        /// <summary>
        /// i 番目の行
        /// </summary>
        public IGScrollItem GetLineAt(int i)
        {
            // Out-of-range indexes return null instead of throwing.
            if (i < 0 || i >= _lines.Count)
            {
                return null;
            }
            return _lines[i];
        }

        /// <summary>
        /// i 番目の行 (T でなければ default)
        /// </summary>
        public T GetLineAt<T>(int i)
        {
            IGScrollItem line = GetLineAt(i);
            // A null row or one of another type yields default(T), which is null for reference
            // types.
            if (line is T)
            {
                return (T)line;
            }
            return default(T);
        }

        /// <summary>
        /// T である行の一覧
        /// </summary>
        public List<T> GetLines<T>()
        {
            List<T> list = new List<T>();
            for (int i = 0; i < _lines.Count; i++)
            {
                if (_lines[i] is T)
                {
                    list.Add((T)_lines[i]);
                }
            }
            return list;
        }

        #endregion

        #region position

        /// <summary>
        /// 並べ直して位置を反映する
        /// </summary>
        public void Refresh()
        {
            // Layout must run first so ApplyPositions and the scroll bar use the new tops and
            // content height.
            Layout();
            ApplyPositions();
            RefreshScrollBar();
        }

        /// <summary>
        /// 行や表示範囲の大きさが変わった時、スクロールの最大を計算し直す
        /// </summary>
        public void RefreshPositionMax()
        {
            // Only the layout and content height are updated; rows are not moved until the next
            // ApplyPositions, done here by Update.
            Layout();
        }

        /// <summary>
        /// スクロール位置を先頭に戻す。
        /// </summary>
        /// <param name="bIsListToScreenOut">リストを表示範囲の外から入ってくるように動かす</param>
        /// <param name="f_speed">戻る速さ (残りの 1/|f_speed| ずつ)。負なら末尾へ</param>
        public void ResetPosition(bool bIsListToScreenOut = false, float f_speed = 0)
        {
            Layout();

            // The return rate stays in effect for later overscroll returns in Update; e.g. f_speed
            // 4 or -4 gives 0.25 per frame, while anything with magnitude under 1 keeps the
            // default.
            _return_rate = Math.Abs(f_speed) >= 1f ? 1f / Math.Abs(f_speed) : RETURN_RATE_DEFAULT;

            float target = f_speed < 0 ? position_max : 0f;
            if (bIsListToScreenOut)
            {
                // The position is placed one area height outside the range, so Update pulls the
                // list in from off screen; e.g. with f_speed 0 it starts at -576 and moves to
                // -432, -324, and so on toward 0.
                _current_position = f_speed < 0 ? target + AreaHeight : target - AreaHeight;
            }
            else
            {
                _current_position = target;
            }

            ApplyPositions();
            RefreshScrollBar();
        }

        /// <summary>
        /// 行が表示範囲の先頭 (+ f_offset) に来るようにスクロールする
        /// </summary>
        public void Focus(IGScrollItem line, float f_offset = 0)
        {
            int idx = _lines.IndexOf(line);
            if (idx < 0)
            {
                return;
            }

            Layout();
            float pos = _infos[idx].top + f_offset;
            // The row's top is clamped into the scroll range; e.g. a top of 800 with a maximum of
            // 424 scrolls to 424, so rows near the end cannot reach the view top.
            _current_position = Math.Min(Math.Max(pos, 0f), position_max);

            ApplyPositions();
            RefreshScrollBar();
        }

        // 行の配置を計算する
        private void Layout()
        {
            int columns = ColumnPerRow;
            float cursor = 0;
            int col = 0;

            // The cursor walks down the content in cell rows. For example with 3 columns, four
            // grid rows then a free row of size 50: three get top 0, the fourth top 100, the free
            // row closes the partial line and gets top 200, and the content height is 250.
            for (int i = 0; i < _infos.Count; i++)
            {
                LineInfo info = _infos[i];
                // A destroyed row takes no space and does not advance the column, so later rows
                // close up; its old x and top stay as they were.
                if (IsDestroyed(info.line))
                {
                    info.height = 0;
                    continue;
                }

                GScrollItemFreeSize fs = info.line as GScrollItemFreeSize;
                if (fs != null)
                {
                    // A free-size row always starts a new line, so a partly filled line of cells
                    // is closed first.
                    if (col > 0)
                    {
                        cursor += CellHeight;
                        col = 0;
                    }
                    info.x = fs.paddingX;
                    info.top = cursor;
                    info.offset_y = fs.paddingY;
                    info.height = fs.size;
                    cursor += fs.size;
                }
                else
                {
                    info.x = col * CellWidth + CellPaddingX;
                    info.top = cursor;
                    info.offset_y = CellPaddingY;
                    info.height = CellHeight;

                    col++;
                    if (col >= columns)
                    {
                        col = 0;
                        cursor += CellHeight;
                    }
                }
            }
            // A partly filled last line still takes a full cell height.
            if (col > 0)
            {
                cursor += CellHeight;
            }

            _content_height = cursor;
        }

        // 行の位置を反映する
        private void ApplyPositions()
        {
            for (int i = 0; i < _infos.Count; i++)
            {
                LineInfo info = _infos[i];
                if (IsDestroyed(info.line))
                {
                    continue;
                }

                // Content y grows downward and screen y downward is negative, so the top is
                // negated and the scroll position lifts the rows; e.g. top 200 with position 150
                // gives y -50.
                float y = -info.top + info.offset_y + _current_position;
                // SetPos is skipped when nothing changed, so if something else moves a row it
                // stays there until its computed x or y changes.
                if (info.last_x == info.x && info.last_y == y)
                {
                    continue;
                }
                info.last_x = info.x;
                info.last_y = y;
                info.line.SetPos(info.x, y);
            }
        }

        // 表示範囲に出入りした行に知らせる
        private void CheckViewArea()
        {
            float view_top = _current_position;
            float view_bottom = _current_position + AreaHeight;

            for (int i = 0; i < _infos.Count; i++)
            {
                LineInfo info = _infos[i];
                if (IsDestroyed(info.line))
                {
                    continue;
                }

                // An overlap test in content coordinates with strict bounds; e.g. position 150 and
                // area 576 give a view of 150 to 726, so a row at top 100 with height 100 is
                // inside, but one ending exactly at 150 is not.
                bool isInView = info.top < view_bottom && info.top + info.height > view_top;
                // Callbacks fire only on a change of state, not every frame while a row stays
                // inside or outside.
                if (isInView == info.isInView)
                {
                    continue;
                }
                info.isInView = isInView;

                if (isInView)
                {
                    info.line.OnViewArea();
                }
                else
                {
                    info.line.OnViewAreaOut();
                }
            }
        }

        private void RefreshScrollBar()
        {
            if (scroll_bar == null)
            {
                return;
            }

            // The ratio is not clamped, so content shorter than the area gives more than 1, e.g.
            // 576 / 250 is about 2.3; empty content gives 1.
            float rate = _content_height > 0 ? AreaHeight / _content_height : 1f;
            float max = position_max;
            // The position ratio goes below 0 or above 1 while the list is past an end, and is 0
            // when the list cannot scroll.
            float pos = max > 0 ? _current_position / max : 0f;

            // The bar is only called when a value changed since the last call.
            if (rate != _last_bar_rate)
            {
                _last_bar_rate = rate;
                scroll_bar.SetBarRate(rate);
            }
            if (pos != _last_bar_pos)
            {
                _last_bar_pos = pos;
                scroll_bar.SetBarPos(pos);
            }
        }

        // Destroy された行
        private static bool IsDestroyed(IGScrollItem line)
        {
            UnityEngine.Object o = line as UnityEngine.Object;
            // The interface comparison checks for a real null reference, and the Unity Object
            // comparison also reports a destroyed object as null even though the reference still
            // exists.
            return line == null || (o is object && o == null);
        }

        #endregion

        #region scroll

        public override void OnGDrag(Vector2 delta)
        {
            // When touch scrolling is off, the base drag handling is skipped as well.
            if (!isTouchToScroll)
            {
                return;
            }

            base.OnGDrag(delta);

            // The raw drag is added with no clamp, so the list can be pulled past either end and
            // Update pulls it back later.
            _current_position += delta.y;
            // The frame is recorded so Update does not apply overscroll return or inertia during
            // the same frame as a drag.
            _frame_last_drag = Time.frameCount;

            if (scroll_bar != null)
            {
                scroll_bar.Show();
            }
        }

        public override void Update()
        {
            base.Update();

            // Layout runs every frame so changes in row sizes or area height reach the scroll
            // limits without an explicit Refresh.
            Layout();

            if (_frame_last_drag != Time.frameCount)
            {
                float max = position_max;
                float target = Math.Min(Math.Max(_current_position, 0f), max);

                if (target != _current_position)
                {
                    // 端を越えているので戻る
                    _current_position += (target - _current_position) * _return_rate;
                    // Each frame closes a fixed fraction of the gap, so it would never reach the
                    // target exactly; e.g. from -100 at 0.25 it goes -75, -56.25 and so on, and
                    // snaps once under half a unit.
                    if (Math.Abs(target - _current_position) < 0.5f)
                    {
                        _current_position = target;
                    }
                }
                else if (isTouchToScroll && dragSpeedY != 0)
                {
                    // 慣性
                    _current_position += dragSpeedY;
                }
            }

            // Positions, visibility and the scroll bar are updated every frame, including frames
            // with a drag.
            ApplyPositions();
            CheckViewArea();
            RefreshScrollBar();
        }

        #endregion

        public override void Dispose(EventManager evtm = null)
        {
            // Dispose may be called more than once; later calls do nothing.
            if (isDisposed) { return; }

            // The rows are disposed with the same EventManager before the base class tears down
            // this object.
            ClearLines(evtm);
            scroll_bar = null;
            base.Dispose(evtm);
        }
    }
}
