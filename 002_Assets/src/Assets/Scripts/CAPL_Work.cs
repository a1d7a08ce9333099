/*
 * Models one timed production, upgrade, medical or cocoon job reported by the server, on top of a
 * base class that turns remaining and total seconds into progress and completion. SetFromServerJS
 * fills the fields and derives TotalSecond and CompleteDt. remain_sec then counts down against
 * server time, unless isStop freezes it at the last reported milliseconds. The job kind and
 * display name come from the worker type, the work type and the config row for TargetTid, and are
 * cached on first read.
 */
using CaGameLib;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CA
{
	/// <summary>
	/// 생산, 생성, 업그레이드 작업
	/// </summary>
	public class CAOP_Work : CAOperate
	{
		public enum TYPE
		{
			none = 0,
			build_new,			///건설
			build_upgrade,		///건설 업그레이드
			ship_new,			///함선 제작
			ship_upgrade,		///함선 업그레이드
			canon_new,			///대포 제작
			canon_upgrade,		///대포 업그레이드
			forge_new,			///생산, 개량 공방 제작
			forge_upgrade,		///생산, 개량 공방 업그레이드
			workshop_new,		///제작 공방 제작
			workshop_upgrade,	///제작 공방 업그레이드
			agent_medical,		///의료 작업
			cocoon,				///고치 작업
		};

		public long Id;
		public CONSTANT.WORKER_TYPE WorkerType;
		public CONSTANT.WORK_TYPE WorkType;
		public long WorkerId;
		public string TargetTid;
		public long TargetId;				///작업물 ID
		public int TargetCount;///만드는 개수
		public int TargetPositionX;			///기지 슬롯
		public int TargetPositionY;
		public DateTime CreateDt;			///서버에서 현재 시각
		double TotalMinute;					///서버에서 현재시각의 분
		public DateTime CompleteDt;			///완료 예정 시각
		public long ResultId;				///결과
		public string ResultTid;			///결과

		////////////////////////////////////////////////////
		/// <summary>
		/// 의료병 여부
		/// </summary>
		public bool isAgentMedical
		{
			get
			{
				// A hospital worker doing REPAIR is a medical job, while CREATE at the hospital is
				// a cocoon release.
				return WorkerType == CONSTANT.WORKER_TYPE.HOSPITAL && WorkType == CONSTANT.WORK_TYPE.REPAIR;
			}
		}

		public bool isCocoonRelease
		{
			get
			{
				return WorkerType == CONSTANT.WORKER_TYPE.HOSPITAL && WorkType == CONSTANT.WORK_TYPE.CREATE;
			}
		}

		public bool isShipUpgrade
		{
			get
			{
				return WorkerType == CONSTANT.WORKER_TYPE.DOCKYARD && WorkType == CONSTANT.WORK_TYPE.UPGRADE;
			}
		}

		public bool isProduction/// 생산 작업
		{
			get { return WorkerType == CONSTANT.WORKER_TYPE.DOCKYARD || WorkerType == CONSTANT.WORKER_TYPE.WORKSHOP || WorkerType == CONSTANT.WORKER_TYPE.FORGE; }
		}

		public override int remain_sec///남은시간
		{
			// While stopped, the stored milliseconds are used directly, and the cast truncates
			// (90500 ms gives 90 s). Otherwise the value is the seconds left until CompleteDt on
			// the server clock.
			get { return isStop ? (int)(RemainMSec / 1000) : CAPlay.GetRemainSecServerTime(CompleteDt); }
		}

		///작업 종류
        private TYPE _type_simple = TYPE.none;
        public TYPE type_simple
        {
            get
            {
                // none doubles as the not-yet-computed marker, so a job that resolves to none,
                // such as one with an unknown TargetTid, is computed again on every read.
                if (_type_simple == TYPE.none)
                {
                    _type_simple = GetWorkType(this);
                }
                return _type_simple;
            }
        }

		public void SetIdHaven( long l_Id_Haven)
		{
			_Id_Haven = l_Id_Haven;
		}
		public void SetFromServerJS( JObject tk )
		{
			GJSConvert.To(ref Id, tk, "Id");
			GJSConvert.ToEnum(ref WorkerType, tk, "WorkerType");
			GJSConvert.ToEnum(ref WorkType, tk, "WorkType");
			GJSConvert.To(ref WorkerId, tk, "WorkerId");
			GJSConvert.To(ref TargetTid, tk, "TargetTid");
			GJSConvert.To(ref TargetId, tk, "TargetId");
			GJSConvert.To(ref TargetCount, tk, "TargetCount");
			GJSConvert.To(ref TargetPositionX, tk, "TargetPositionX");
			GJSConvert.To(ref TargetPositionY, tk, "TargetPositionY");
			if (GJSConvert.Has(tk, "CreateDt"))
			{
				var dt = CAPlay.ParseServerTime(GJSConvert.To<string>(tk, "CreateDt"));
				if (dt != CreateDt)
				{
					CreateDt = dt;
				}
			}
			if (GJSConvert.To(ref TotalMinute, tk, "TotalMinute"))
			{
				// Minutes may be fractional: 2.5 gives TotalSecond 150, and the cast drops any
				// fraction of a second.
				TotalSecond = (int)(TotalMinute * 60);
			}
			if (GJSConvert.To(ref RemainMSec, tk, "RemainMilliSecond"))
			{//남은시간 갱신
				// Anchors the finish time to the server time at the moment the message is read:
				// 30000 ms left at 12:00:00 gives 12:00:30. RemainMSec itself is kept for stopped
				// jobs.
				CompleteDt = CAPlay.server_time.AddMilliseconds(RemainMSec);
			}
			GJSConvert.To(ref ResultId, tk, "ResultId");
			GJSConvert.To(ref ResultTid, tk, "ResultTid");
		}

		////////////////////////////////////////////////////
		private string _NameWork = null;
		public string NameWork
		{
			get
			{
				// Cached on first read. The empty name returned when the config row is missing is
				// not null, so it is kept and never retried, unlike type_simple.
				if (_NameWork == null)
				{
					_NameWork = GetNameWork(this);
				}
				return _NameWork;
			}
		}

		////////////////////////////////////////////////////
		public static string GetNameWork(CAOP_Work wk)
		{
			if (wk == null)
			{
				return string.Empty;
			}
			////////////////////////////////////////////////
			///의료병일때
			if (wk.isAgentMedical)
			{
                // For medical jobs the name comes from the agent found by TargetId rather than
                // from TargetTid's config. A missing agent gives level 0 and an empty name.
                CAUO_Agent agent = CAPlay.user.GetAgent(wk.TargetId);
				return CAText.Get("NAME_WORK_AGENT_MEDICAL", agent != null ? agent.Level : 0, agent != null ? agent.NameAgent : string.Empty);
			}

			CACFG_Row row = CACFG.GetConfig(wk.TargetTid);
			if ( row == null )
			{
				return string.Empty;
			}
			// Only CACFG_Create rows carry the upgrade flag and the canon type. For other row
			// types, the builder, dockyard, forge and workshop cases return the plain row name.
			CACFG_Create cfg = row is CACFG_Create ? (CACFG_Create)row : null;
			bool isUpgrade = cfg != null && cfg.isUpgrade;
			switch (wk.WorkerType)
			{
				case CONSTANT.WORKER_TYPE.BUILDER://건물
					{///건물 이름
						return cfg == null ? row.Name : CAText.Get(isUpgrade ? "NAME_WORK_BUILD_UPGRADE" : "NAME_WORK_BUILD_NEW", cfg.Name);
					}
				case CONSTANT.WORKER_TYPE.DOCKYARD://함선
					{///대포 이름
						// Dockyard jobs make both ships and canons; the config type decides which
						// text key is used.
						if (cfg != null && cfg.config_type == CACFG.Type.create_canon)
						{
							return CAText.Get(isUpgrade ? "NAME_WORK_CANON_UPGRADE" : "NAME_WORK_CANON_NEW", cfg.Name);
						}
						///함선 이름
						return cfg == null ? row.Name : CAText.Get(isUpgrade ? "NAME_WORK_SHIP_UPGRADE" : "NAME_WORK_SHIP_NEW", cfg.Name);
					}
				case CONSTANT.WORKER_TYPE.FORGE://대장간
					{///대장간 이름
						return cfg == null ? row.Name : CAText.Get(isUpgrade ? "NAME_WORK_FORGE_UPGRADE" : "NAME_WORK_FORGE_NEW", cfg.Name);
					}
				case CONSTANT.WORKER_TYPE.WORKSHOP://공방
					{///공방 이름
						return cfg == null ? row.Name : CAText.Get(isUpgrade ? "NAME_WORK_WORKSHOP_UPGRADE" : "NAME_WORK_WORKSHOP_NEW", cfg.Name);
					}
				case CONSTANT.WORKER_TYPE.HOSPITAL://에이전트
					{///고치 부화기하기
						return CAText.Get("NAME_WORK_COCOON", row.Name);
					}
			}
			return row.Name;
		}

		////////////////////////////////////////////////////
		public static TYPE GetWorkType(CAOP_Work wk)
		{
			if ( wk == null )
			{
				return TYPE.none;
			}
			// Unlike GetNameWork, this lookup comes before the medical check, so a medical job
			// whose TargetTid has no config row is typed none.
			CACFG_Row row = CACFG.GetConfig(wk.TargetTid);
			if (row == null)
			{
				return TYPE.none;
			}
			////////////////////////////////////////////////
			///의료병일때
			if (wk.isAgentMedical)
			{
				return TYPE.agent_medical;
			}
			CACFG_Create cfg = row is CACFG_Create ? (CACFG_Create)row : null;
			bool isUpgrade = cfg != null && cfg.isUpgrade;
			switch (wk.WorkerType)
			{
				case CONSTANT.WORKER_TYPE.BUILDER: return isUpgrade ? TYPE.build_upgrade : TYPE.build_new;
				case CONSTANT.WORKER_TYPE.DOCKYARD:
					if (cfg != null && cfg.config_type == CACFG.Type.create_canon)
					{
						return isUpgrade ? TYPE.canon_upgrade : TYPE.canon_new;
					}
					return isUpgrade ? TYPE.ship_upgrade : TYPE.ship_new;
				case CONSTANT.WORKER_TYPE.FORGE: return isUpgrade ? TYPE.forge_upgrade : TYPE.forge_new;
				case CONSTANT.WORKER_TYPE.WORKSHOP: return isUpgrade ? TYPE.workshop_upgrade : TYPE.workshop_new;
				case CONSTANT.WORKER_TYPE.HOSPITAL: return TYPE.cocoon;
			}
			return TYPE.none;
		}

		/// <summary>
		/// 결과 보정후
		/// </summary>
        public static List<CATIDCount> GetResultCounts(CAOP_Work wk, List<CATIDCount> rlt = null)
        {
            // Returns rlt unchanged, possibly null, when TargetTid has no create config. Otherwise
            // it appends to the list passed in, or creates one when none is given.
            CACFG_Create cfg = CACFG_Create.GetConfig(wk.TargetTid);
            if (cfg == null)
            {
                return rlt;
            }
            if (rlt == null)
            {
                rlt = new List<CATIDCount>();
            }
            for( int i = 0, n = cfg.ResultTidCount.Length; i <n; i++)
            {
                CATIDCount tidc = cfg.ResultTidCount[i];
                if ( tidc != null )
                {
                    // Each configured output is scaled by the job's TargetCount: 3 per unit with
                    // TargetCount 4 adds 12. Null entries are skipped.
                    rlt.Add(new CATIDCount(tidc.tid, tidc.count * wk.TargetCount));
                }
            }
            return rlt;
        }
        public static List<CATIDCount> GetResultSingle(CAOP_Work wk, List<CATIDCount> rlt = null)
        {
            CACFG_Create cfg = CACFG_Create.GetConfig(wk.TargetTid);
            if (cfg == null)
            {
                return rlt;
            }
            if (rlt == null)
            {
                rlt = new List<CATIDCount>();
            }
            // Adds the single ResultTid with count 1, ignoring both TargetCount and
            // ResultTidCount.
            rlt.Add(new CATIDCount(cfg.ResultTid, 1));
            return rlt;
        }
        
	}

    /// <summary>
    /// Base class for timed operations: subclasses override remain_sec, and progress and completion
    /// are derived from it and TotalSecond.
    /// </summary>
    public class CAOperate
    {
        protected long _Id_Haven;
        public long Id_Haven
        {
            get { return _Id_Haven; }
        }

        protected long RemainMSec;

        public bool isStop;

        public long TotalSecond { get; protected set; }///전체 완성 시간

        public virtual int remain_sec
        {
            get { return 0; }
        }

        public virtual float rate_progress///진행율
        {
            get
            {
                // Progress is 1 minus the remaining share, clamped to the range 0 to 1: 30 s left
                // of 120 gives 0.75. A TotalSecond of 0 counts as finished, which avoids dividing
                // by zero.
                return TotalSecond == 0 ? 1f : (float)Math.Min(Math.Max(1.0 - (double)remain_sec / (double)TotalSecond, 0.0), 1.0);
            }
        }
        public bool isComplete///완료
        {
            // With the base remain_sec of 0, a plain CAOperate instance always reports complete.
            get { return remain_sec <= 0; }
        }
    }

}
