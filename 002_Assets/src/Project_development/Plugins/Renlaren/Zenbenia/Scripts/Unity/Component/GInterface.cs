namespace Zenbenia {
	namespace Unity {
	#region Button
		public interface IGScrollItem {
			void OnViewArea();
			void OnViewAreaOut();
			void SetPos(float x, float y);
		}
		public interface IGScrollbar {
			void SetBarRate(float f);
			void SetBarPos(float f);
			void Show();
		}
	#endregion
	#region IEvent
		public interface IEventDispatcher {
			void		addEventListener(string type, GEvent.EventFunction func);
			void		removeEventListener(string type, GEvent.EventFunction func);
			bool		hasListener();
			void		dispatchEvent(string sType);
			void		dispatchEvent<T>(string sType, T v);
			void		dispatchEvent(GEvent evt);
			void		Dispose(EventManager evtm = null);
		}
		public interface IBackButton {
			void OnBackButton();
		}
	#endregion
	}
}
