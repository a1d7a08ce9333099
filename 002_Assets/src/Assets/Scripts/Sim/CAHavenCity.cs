/*
 * Touchable map field that sends every touch-up as EVENT_CLICK_FIELD with its position. If no
 * go_cell_place is assigned, Awake creates one as a child at z -1.
 */
using Zenbenia.Unity;
using UnityEngine;
namespace CA.Sim
{
  public class CAHavenCity : GMonoBehaviour
	{
    public const string EVENT_CLICK_FIELD = "OnClickField";
    public GameObject go_cell_place;

    public override void OnGTouchUp(Vector2 pos)
    {
      base.OnGTouchUp(pos);
      this.dispatchEvent(EVENT_CLICK_FIELD, pos);
    }
    public override void Awake()
    {
      base.Awake();
      if (go_cell_place == null)
      {
        go_cell_place = new GameObject("go_cell_place");
        GUnity.AddChildTo(go_cell_place, this.gameObject);
        GUnity.SetZ(go_cell_place, -1);
      }
    }
  }
}
