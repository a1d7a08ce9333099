/*
 * Grid cell marker that shows either an outline or a filled, tintable cell. Awake replaces any
 * UITexture on the two children with GTextureObject copies of the same texture and starts with the
 * cell off. isOn toggles which child is visible, and Set places the cell at its isometric screen
 * position.
 */
using UnityEngine;
using Zenbenia.Unity;

using CA;
using CA.UI;
namespace CA.Sim
{
	public class CAHavenCell : MonoBehaviour
	{
		public const string PREFAB = "Scenes/Sim/HavenDisplay/CAHavenCell";
		
		public GameObject line;
		public GameObject cell;
		
		GTextureObject _texture_cell;
		
		public int posX;
		public int posY;
		
		private bool _isOn;
		
		void Awake(){
			isOn = false;
			GTextureObject gto;
			UITexture ut = line.GetComponent<UITexture>();
			if(ut!=null)
			{
				gto = GTextureObject.New(ut.mainTexture as Texture2D, null, 1);
				GUnity.AddChildTo(gto.gameObject, line, true, true);
				Object.Destroy(ut);
			}
			ut = cell.GetComponent<UITexture>();
			if(ut!=null)
			{
				gto = GTextureObject.New(ut.mainTexture as Texture2D, null, 1);
				GUnity.AddChildTo(gto.gameObject, cell, true, true);
				Object.Destroy(ut);
				
				_texture_cell = gto;
			}
		}

		public bool isOn{
			get{
				return _isOn;
			}
			
			set{
				_isOn = value;
				GUnity.SetActive(cell, _isOn);
				GUnity.SetActive(line, !_isOn);
			}
		}
		
		public void SetCellColor(bool bRed) {
			if (_texture_cell == null) return;
			
			// Both tints keep alpha at 150, so the cell stays semi-transparent; without a
			// converted cell texture the call does nothing.
			if (bRed) _texture_cell.color = new Color32(255, 0, 0, 150);
			else _texture_cell.color = new Color32(0, 255, 0, 150);
		}
		
		public void Set(int ix, int iy){
			posX = ix;
			posY = iy;
			
			Vector2 v = CAHavenDisplaySimple.ConvertPosFieldToScreen(ix, iy);
			GUnity.SetXY(gameObject, v.x, v.y);
		}
	}
}
