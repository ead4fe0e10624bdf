using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
	public class InventoryToggle : Toggle
	{
		public Text label;

		protected override void Awake()
		{
            base.Awake();

            // The prefab must contain Background/Text with a Text component, or Awake throws.
            label = transform.Find("Background").Find("Text").GetComponent<Text>();
		}
	}
}
