/*
 * Contracts for scroll list items (entering and leaving view, positioning), scrollbars, and
 * back-button handling.
 */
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
		public interface IBackButton {
			void OnBackButton();
		}
	#endregion
	}
}
