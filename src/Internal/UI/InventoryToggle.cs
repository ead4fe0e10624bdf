using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
	public class InventoryToggle : Toggle
	{
		public Text label;

		protected override void Start()
		{
            base.Start();

            // The prefab must contain Background/Text with a Text component, or Start throws.
            label = transform.Find("Background").Find("Text").GetComponent<Text>();
		}
	}
}
