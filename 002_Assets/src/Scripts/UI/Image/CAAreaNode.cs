/*
 * Builds and shows an adventure area map. SetAreaInfo disposes old nodes and lines, then positions
 * the map root from the image offsets. It downloads the map image and keeps the root inside the
 * view once the image loads, then creates one node per area node and one line per link that has a
 * matching node. Each node shows the texture for its size type, turns grey and half-transparent
 * when neither On nor Focus, and pulses in colour when Focus is set.
 */
namespace CA.UI.Image
{
    using System.Collections.Generic;
    using UnityEngine;
    using Zenbenia.Unity;
    using CA.ServerData;
    using Zenbenia.Unity.Motion;
    using CA.App;

    /// <summary>
    /// 모험구역 지도의 한 노드를 표시하는 컴포넌트
    /// </summary>
    public class CAAreaNode : GMonoBehaviour
    {
        public const string PREFAB = "UICommon/Component/CAAreaNode";

        public UITexture tx_l;

        public UITexture tx_m;

        public UITexture tx_s;

        /// <summary>
        /// Returns 0 until Init has assigned node.
        /// </summary>
        public int No
        {
            get
            {
                if (node != null)
                {
                    return node.No;
                }
                return 0;
            }
        }

        /// <summary>
        /// AreaInfo정보를 받아서 각 Node를 생성하고 Link를 이어준다.
        /// </summary>
        public static void SetAreaInfo(CASD_AreaInfo ai,
            GameObject go_area_map, UITexture tx_area_map,
            List<CAAreaNode> arr_nodes, List<CAAreaNodeLine> arr_lines,
            int i_view_w, int i_view_h)
        {
            if (arr_nodes != null)
            {
                // Disposes from the end so each index stays valid, then clears the list for
                // refilling.
                for (int i = arr_nodes.Count - 1; i >= 0; i--)
                {
                    arr_nodes[i].Dispose();
                }
                arr_nodes.Clear();
            }

            if (arr_lines != null)
            {
                for (int i = arr_lines.Count - 1; i >= 0; i--)
                {
                    arr_lines[i].Dispose();
                }
                arr_lines.Clear();
            }

            // The map texture stays hidden until the new image has loaded and been sized.
            GUnity.ActiveOff(tx_area_map);

            // The old objects are cleared even when there is no area to show.
            if (ai == null || go_area_map == null)
            {
                return;
            }

            //루트 xy 세팅
            float x = ai.AreaImg_X * (-1f);
            float y = ai.AreaImg_Y;

            x *= go_area_map.scaleX();
            y *= go_area_map.scaleY();
            go_area_map.SetXY(x, y);

            List<string> file_names = new List<string>();
            if (!string.IsNullOrEmpty(ai.AreaImg_FileName))
            {
                file_names.Add(ai.AreaImg_FileName);
                // The download runs first, then the texture is loaded; sizing and clamping happen
                // in the inner callback, after both have finished.
                DisplayFileDownloadMini.NewOnline(file_names, () =>
                {
                    CAPlay.rsc.SetTexture(tx_area_map, ai.AreaImg_FileName, (gtx) =>
                    {
                        GUnity.ActiveOn(tx_area_map);
                        GNGUI.SetTextureSize(tx_area_map, gtx.texture);

                        if (go_area_map != null)
                        {
                            int w = gtx.texture.width;
                            int h = gtx.texture.height;
                            float r_x = go_area_map.x();
                            float r_y = go_area_map.y();
                            // Keeps r_y between 0 and the image height times scaleY minus the view
                            // height. The upper limit is applied last, so an image shorter than
                            // the view leaves r_y negative.
                            if (r_y < 0)
                            {
                                r_y = 0f;
                            }

                            float max_y = h * go_area_map.scaleY() - i_view_h;
                            if (r_y > max_y)
                            {
                                r_y = max_y;
                            }

                            // Keeps r_x between the view width minus the scaled image width and 0.
                            // Example: width 2000 at scale 1 in a 1280 view gives max_x -720, so
                            // -900 becomes -720; an image narrower than the view ends at 0,
                            // because that check comes last.
                            float max_x = i_view_w - w * go_area_map.scaleX();
                            if (r_x < max_x)
                            {
                                r_x = max_x;
                            }

                            if (r_x > 0)
                            {
                                r_x = 0;
                            }
                            go_area_map.SetXY(r_x, r_y);
                        }
                    });
                });
            }

            // ai.AreaNodes must be non-null; depth 100 for nodes against 10 for lines draws nodes
            // above lines.
            for (int i = 0, i_MAX = ai.AreaNodes.Count; i < i_MAX; i++)
            {
                CAAreaNode node = New<CAAreaNode>(PREFAB, go_area_map.transform);
                node.Init(ai.AreaNodes[i]);
                node.AddDepth(100);
                if (arr_nodes != null)
                {
                    arr_nodes.Add(node);
                }
            }

            // Lines are found through the node list, so without it no lines are built even though
            // the nodes exist.
            if (arr_nodes == null)
            {
                return;
            }

            for (int i = 0, i_MAX = arr_nodes.Count; i < i_MAX; i++)
            {
                CAAreaNode startNode = arr_nodes[i];
                int[] links = startNode.node.Link;
                if (links == null)
                {
                    continue;
                }

                // Each link makes its own line, so two nodes that list each other get two
                // overlapping lines; a link to an unknown number is skipped.
                for (int j = 0, j_max = links.Length; j < j_max; j++)
                {
                    int i_No = links[j];
                    // Linear search by node number; if several nodes share a number, the first one
                    // wins.
                    CAAreaNode endNode = arr_nodes.Find((anode) => { return anode.No == i_No; });
                    if (endNode == null)
                    {
                        continue;
                    }
                    // This path is the same string as CAAreaNodeLine.PREFAB.
                    var line = New<CAAreaNodeLine>("UICommon/Component/CAAreaNodeLine", go_area_map.transform);
                    line.Init(startNode, endNode);
                    line.AddDepth(10);
                    if (arr_lines != null)
                    {
                        arr_lines.Add(line);
                    }
                }
            }
        }

        public CASD_AreaNode node { get; private set; }

        public override void Awake()
        {
            base.Awake();

            // All size textures start hidden; Init turns on only the one named by Type, and any
            // other Type leaves all three off.
            GUnity.ActiveOff(tx_l);
            GUnity.ActiveOff(tx_m);
            GUnity.ActiveOff(tx_s);
        }

        /// <summary>
        /// CASD_AreaNode의 데이터에 따라 자신을 설정한다.
        /// </summary>        
        public void Init(CASD_AreaNode nd)
        {
            this.node = nd;
            // Y is negated when placing the node, matching the negated image X offset in
            // SetAreaInfo.
            this.SetXY(nd.X, nd.Y * (-1f));
            switch (nd.Type)
            {
                case "s": GUnity.ActiveOn(tx_s); break;
                case "m": GUnity.ActiveOn(tx_m); break;
                case "l": GUnity.ActiveOn(tx_l); break;
            }

            // Only active textures are changed; a failed grayscale conversion is ignored, but the
            // 0.5 alpha is still applied.
            if (nd.On == false && nd.Focus == false)
            {
                UITexture[] tx_set = this.GetComponentsInChildren<UITexture>();
                if (tx_set != null)
                {
                    for (int i = tx_set.Length - 1; i >= 0; i--)
                    {
                        if (!GUnity.GetActive(tx_set[i]))
                        {
                            continue;
                        }
                        try
                        {
                            tx_set[i].mainTexture = GTextureFilter.Grayscale((Texture2D)tx_set[i].mainTexture);

                        }
                        catch
                        {
                        }
                        tx_set[i].alpha = 0.5f;
                    }
                }
            }

            if (nd.Focus)
            {
                // A looping 60-frame motion: the first step tints toward blue from frame 0 for 25
                // frames, the second returns to white from frame 25 for 25 frames.
                GMotion.New(this, 60, false).SetLoop(true)
                    .SetMotionColorRGB(0.5f, 0.5f, 1f, 0.5f, 0, 25)
                    .SetMotionColorRGB(1f, 1f, 1f, 0.5f, 25, 25);
            }
        }
    }
}
