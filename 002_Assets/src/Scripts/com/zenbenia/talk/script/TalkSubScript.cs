/*
 * Turns one XML element of a talk script into a typed command object. New maps the element name to
 * an SCType through GetCmd, NewWithCmd picks the matching subclass, and the virtual init reads the
 * attributes. Every subclass calls base.init first, so type, cd_subID and delay are set before its
 * own fields. Commands without a subclass get a plain TalkSubScript carrying only the base fields;
 * this covers DELAY, HIDE_BASE_UI, VIEW_BASE_UI, NONE and unknown names.
 */
using System;
using System.Xml;
using UnityEngine;
using Zenbenia.Xml;
using Motion = Zenbenia.Unity.Motion;


namespace Zenbenia.Unity.Talk {
	/// <summary>
	/// Talk组件脚本 子脚本
	/// </summary>
	public class TalkSubScript
	{

		#region Const

		/// <summary> 数据库名字 </summary>
		public const string TABLE_NAME = "table_sub_script";
		/// <summary> XmlCode名字 </summary>
		public const string XMLCODE_NAME = "cd_subID";
		#endregion

		#region Member
		/// <summary>
		/// NONE is what GetCmd returns for any element name it does not know.
		/// </summary>
		public enum SCType
		{
			NONE = 0, 
			REMOVE = 1,
			CLEAR_LAYER = 2,
			PLACE = 3,
			ADD_CHR = 4,
			ADD_IMG = 5,
			ADD_SPINE = 6,
			CHANGE_NAME  = 7,
			SET = 8,
			DELAY = 9,
			HIDE_BASE_UI = 10,
			VIEW_BASE_UI = 11,
			SET_SKIPABLE =  12,
			MOTION = 13,
			MOTION_SLIDER = 14,
			MOTION_VIBRATE = 15,
			SELECTION = 16,
			RESERVE_IDX = 17,
			MUSIC = 18,
			SND = 19,
			MOVIE = 20,
			BG = 21,
			BG_DIRECT = 22,
			REVERSE = 23,
			FOCUS = 24,
			CUSTOM = 25,
		}
		

		public string cd_subID;
		public SCType type;
		/// <summary>
		/// Read from the delay attribute in the base init.
		/// </summary>
		public int delay;
		#endregion

		#region class func

		/// <summary>
		/// Protected, so base-class instances come only from New or NewWithCmd.
		/// </summary>
		protected TalkSubScript ()
		{
			
		}

		/// <summary> 实例化 </summary>
		public static TalkSubScript New(XmlNode tx)
		{
			// A null node gives null rather than a command object.
			if(tx == null){
				return null;
			}

			// Construction takes no arguments, so init fills the fields after the subclass has
			// been chosen.
			SCType cmd = GetCmd(tx.Name);
			TalkSubScript tss = NewWithCmd(cmd);
			tss.init(tx);

			return tss;
		}		

		/// <summary>
		/// Always returns an object: a type with no case here, or one set to null, falls back to
		/// the base class.
		/// </summary>
		public static TalkSubScript NewWithCmd(SCType cmd)
		{
			TalkSubScript tss = null;
			switch(cmd)
			{
			case SCType.REMOVE:
				tss = new TalkSubScriptObjectRemove();
				break;
			case SCType.CLEAR_LAYER:
				tss = new TalkSubScriptClearLayer();
				break;
			case SCType.ADD_CHR:
				tss = new TalkSubScriptAddChr();
				break;
			case SCType.ADD_IMG:
				tss = new TalkSubScriptAddImg();
				break;
			case SCType.ADD_SPINE:
				tss = new TalkSubScriptAddSpine();
				break;
			case SCType.CHANGE_NAME:
				tss = new TalkSubScriptChangeName();
				break;
			case SCType.SET:
				tss = new TalkSubScriptSet();
				break;
			case SCType.DELAY:
				tss = null;
				break;
			case SCType.HIDE_BASE_UI:
				tss = null;
				break;
			case SCType.VIEW_BASE_UI:
				tss = null;
				break;
			case SCType.SET_SKIPABLE:
				tss = new TalkSubScriptSetSkipable();
				break;
			case SCType.MOTION:
				tss = new TalkSubScriptMotion();
				break;
			case SCType.MOTION_SLIDER:
				tss = new TalkSubScriptMotionSlider();
				break;
			case SCType.MOTION_VIBRATE:
				tss = new TalkSubScriptMotionVibrate();
				break;
			case SCType.SELECTION:
				tss = new TalkSubScriptSelection();
				break;
			case SCType.RESERVE_IDX:
				tss = new TalkSubScriptReserveIDX();
				break;
			case SCType.MUSIC:
				tss = new TalkSubScriptMus();
				break;
			case SCType.SND:
				tss = new TalkSubScriptSnd();
				break;
			case SCType.MOVIE:
				tss = new TalkSubScriptMovie();
				break;
			case SCType.BG:
				tss = new TalkSubScriptBG();
				break;
			case SCType.BG_DIRECT:
				tss = new TalkSubScriptBGDirect();
				break;
			case SCType.REVERSE:
				tss = new TalkSubScriptReverse();
				break;
			case SCType.FOCUS:
				tss = new TalkSubScriptFocus();
				break;
			case SCType.PLACE:
				tss = new TalkSubScriptPlace();
				break;
			case SCType.CUSTOM:
				tss = new TalkSubScriptCustom();
				break;
			}

			if (tss == null) {
				tss = new TalkSubScript();
			}
			return tss;
		}

		/// <summary>
		/// Exact, case-sensitive match on the element name. 'ssc_mus' gives MUSIC, while 'ssc_Mus'
		/// or any other unknown name gives NONE.
		/// </summary>
		protected static SCType GetCmd(string s)
		{
			switch(s){
			case "ssc_set_skipable":
				return SCType.SET_SKIPABLE;
		
			case "ssc_remove":
				return SCType.REMOVE;
			case "ssc_clear_layer":
				return SCType.CLEAR_LAYER;
			case "ssc_add_chr":
				return SCType.ADD_CHR;
			case "ssc_add_img":
				return SCType.ADD_IMG;
			case "ssc_add_spine":
				return SCType.ADD_SPINE;
			case "ssc_change_name":
				return SCType.CHANGE_NAME;
			case "ssc_set":
				return SCType.SET;
			case "ssc_delay":
				return SCType.DELAY;
			case "ssc_hideBaseUI":
				return SCType.HIDE_BASE_UI;
			case "ssc_viewBaseUI":
				return SCType.VIEW_BASE_UI;
			case "ssc_motion":
				return SCType.MOTION;
			case "ssc_motion_slider":
				return SCType.MOTION_SLIDER;
			case "ssc_motion_vibrate":
				return SCType.MOTION_VIBRATE;
			case "ssc_selection":
				return SCType.SELECTION;
			case "ssc_reserve_idx":
				return SCType.RESERVE_IDX;
			case "ssc_mus":
				return SCType.MUSIC;
			case "ssc_snd":
				return SCType.SND;
			case "ssc_movie":
				return SCType.MOVIE;
			case "ssc_bg":
				return SCType.BG;
			case "ssc_bg_direct":
				return SCType.BG_DIRECT;
			case "ssc_reverse":
				return SCType.REVERSE;
			case "ssc_focus":
				return SCType.FOCUS;
			case "ssc_place":
				return SCType.PLACE;
			case "ssc_custom":
				return SCType.CUSTOM;
			}
			return SCType.NONE;
		}

		protected virtual void init(XmlNode tx)
		{
			if(tx == null){
				return;
			}
			
			// type is derived again from the element name, so it matches the XML element this
			// object was parsed from.
			type = GetCmd(tx.Name);
			GXMLConvert.To(ref cd_subID, tx, XMLCODE_NAME);
			delay = GXMLConvert.ToInt32(tx, "delay");
		}

		#endregion

		public void Dispose ()
		{
		}
	}

	/// <summary>
	/// Character command; scale and y are optional, and hasScale and hasY let a missing attribute
	/// be told apart from an explicit 0.
	/// </summary>
	public class TalkSubScriptAddChr : TalkSubScript
	{
		public string name;
		public string value_of_chr;
		public int pos;
		public int pos_max;
		public bool isDirectApproch;
		public float scale;
		public bool hasScale;
		public float y;
		public bool hasY;


		public TalkSubScriptAddChr(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To(ref name, tx, "name");
			GXMLConvert.To(ref value_of_chr, tx, "value_of_chr");
			GXMLConvert.To(ref pos, tx , "pos");
			GXMLConvert.To(ref pos_max, tx , "pos_max");
			// Any integer above 0 counts as true; 0 or a negative value gives false.
			isDirectApproch = (GXMLConvert.ToInt32(tx, "isDirectApproch") > 0);
			if(GXMLConvert.HasAttrib(tx, "scale")){
				hasScale = true;
				GXMLConvert.To(ref scale, tx , "scale");
			}
			if(GXMLConvert.HasAttrib(tx, "y")){
				hasY = true;
				GXMLConvert.To(ref y, tx , "y");
			}
			
			// Trimmed only after every attribute is read, and a null name is left as it is.
			if(name != null){
				name = name.Trim();
			}
		}
	}
	
	/// <summary>
	/// 添加图像对象
	/// </summary>
	public class TalkSubScriptAddImg : TalkSubScript
	{
		public string layer;
		public string name;
		public string file;
		public int x;
		public int y;
		public float scale;
		public bool isDirectApproch;
		
		public TalkSubScriptAddImg(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To(ref layer, tx, "layer");
			GXMLConvert.To(ref name, tx, "name");
			GXMLConvert.To(ref file, tx, "file");
			GXMLConvert.To(ref x, tx , "x");
			GXMLConvert.To(ref y, tx , "y");
			GXMLConvert.To(ref scale, tx , "scale");
			// Read as a boolean here, whereas TalkSubScriptAddChr treats the same attribute as an
			// integer above 0.
			GXMLConvert.To(ref isDirectApproch, tx , "isDirectApproch");
			
			if(name != null){
				name = name.Trim();
			}
			// A scale of 0 is replaced by 1, so the image is never drawn at zero size.
			if(scale == 0){
				scale = 1;
			}
		}
	}

	public class TalkSubScriptChangeName : TalkSubScript
	{
		public string name;
		public string name_new;
		
		public TalkSubScriptChangeName(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To(ref name, tx, "name");
			GXMLConvert.To(ref name_new, tx, "name_new");
		}
	}

	public class TalkSubScriptAddSpine : TalkSubScript
	{
		public string layer;
		public string name;
		public string path;
		public string animate;
		public int x;
		public int y;
		public float scale;
		public float rotation;
		public bool isRepeat;
		
		public TalkSubScriptAddSpine(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);

			GXMLConvert.To(ref layer, tx, "layer");
			GXMLConvert.To(ref name, tx, "name");
			GXMLConvert.To(ref path, tx, "path");
			GXMLConvert.To(ref animate, tx, "animate");
			GXMLConvert.To(ref x, tx , "x");
			GXMLConvert.To(ref y, tx , "y");
			GXMLConvert.To(ref scale, tx , "scale");
			// Passes 0f as the fallback, so an element without rotation gets 0.
			rotation = GXMLConvert.ToFloat (tx , "rotation", 0f);
			
			if(name != null){
				name = name.Trim();
			}
		}

	}

	public class TalkSubScriptClearLayer : TalkSubScript
	{
		public string layer;
		public float speed;
		
		public TalkSubScriptClearLayer(){}
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			layer = GXMLConvert.ToString (tx, "layer");
			// speed likewise falls back to 0f when the attribute is absent.
			speed = GXMLConvert.ToFloat (tx , "speed", 0f);
		}
	}

	public class TalkSubScriptBG : TalkSubScript
	{
		public string file;
		
		public TalkSubScriptBG(){}

		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To(ref file, tx, "file");
		}
	}
	
	public class TalkSubScriptBGDirect : TalkSubScript
	{
		public string file;
		
		public TalkSubScriptBGDirect(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To(ref file, tx, "file");
		}
	}
	
	public class TalkSubScriptReverse : TalkSubScript
	{
		public string name;
		
		public TalkSubScriptReverse(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To(ref name, tx, "name");
		}
	}

	public class TalkSubScriptFocus : TalkSubScript
	{
		public string name;
		
		public TalkSubScriptFocus(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To(ref name, tx, "name");
		}
	}

	public class TalkSubScriptPlace : TalkSubScript
	{
		public string name;
		public int pos;
		public int pos_max;
		public int motion_frame;
		
		public TalkSubScriptPlace(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To(ref name, tx, "name");
			GXMLConvert.To(ref pos, tx , "pos");
			GXMLConvert.To(ref pos_max, tx , "pos_max");
			// pos and pos_max are read as a pair, as in TalkSubScriptAddChr.
			GXMLConvert.To(ref motion_frame, tx, "motion_frame");
		}
	}
	
	public class TalkSubScriptMotion : TalkSubScript
	{
		public string name;
		public string layer;
		public Motion.GMotionDataSet motion_set;
		
		public TalkSubScriptMotion(){}

		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			name = GXMLConvert.ToString (tx, "name");
			layer = GXMLConvert.ToString (tx, "layer");

			// The motion data lives in a child element rather than in attributes.
			XmlNode nd_motion_set = GXMLConvert.SelectSingleNode(tx, "gmotion_set");
			// An absent child element leaves motion_set null, so code using it must check first.
			motion_set = nd_motion_set != null ? Motion.GMotionDataSet.New ( nd_motion_set ) : null;
			
			if(name != null){
				name = name.Trim();
			}
		}
		
	}
	
	public class TalkSubScriptMotionSlider : TalkSubScript
	{
		public string name;
		public string layer;

		public Motion.GMotionSliderData motion;
		
		public TalkSubScriptMotionSlider(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			name = GXMLConvert.ToString (tx, "name");
			layer = GXMLConvert.ToString (tx, "layer");
			
			XmlNode nd_motion_set = GXMLConvert.SelectSingleNode(tx, "gmotion_slider");
			// An absent gmotion_slider child leaves motion null.
			motion = nd_motion_set != null ? Motion.GMotionSliderData.New ( nd_motion_set ) : null;
			
			if(name != null){
				name = name.Trim();
			}
		}
		
	}
	
	public class TalkSubScriptMotionVibrate : TalkSubScript
	{
		public string name;
		public string layer;
		
		public Motion.GMotionVibrateData motion;
		
		public TalkSubScriptMotionVibrate(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);
			
			name = GXMLConvert.ToString (tx, "name");
			layer = GXMLConvert.ToString (tx, "layer");
			
			XmlNode nd_motion_set = GXMLConvert.SelectSingleNode(tx, "gmotion_vibrate");
			// An absent gmotion_vibrate child leaves motion null.
			motion = nd_motion_set != null ? Motion.GMotionVibrateData.New ( nd_motion_set ) : null;
			
			if(name != null){
				name = name.Trim();
			}
		}
		
	}

	/// <summary>
	/// Extends TalkSubScriptSnd, so base.init runs that class's parsing before the music flags are
	/// read.
	/// </summary>
	public class TalkSubScriptMus : TalkSubScriptSnd
	{
		public bool isPlay;
		public bool isLoop;
		
		public TalkSubScriptMus(){}
		
		protected override void init (XmlNode tx)
		{
			base.init (tx);

			isPlay = GXMLConvert.ToBoolean (tx , "isPlay");
			// Passes true as the fallback, so the music loops unless isLoop says otherwise. isPlay
			// uses the helper's own default.
			isLoop = GXMLConvert.ToBoolean (tx , "isLoop", true);
			
		}

	}
}
