/*
 * Copies a character's health onto a slider every frame and shows deathInfo once the character is
 * dead; nothing here hides it again.
 */
using Regret.Core.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
	public class StatusUI : MonoBehaviour
	{
		public CharacterData data;
		public Slider healthBar;

		public GameObject deathInfo;

		private void Start()
		{

		}

		private void Update()
		{
			healthBar.maxValue = data.data.MaxHealth;
			healthBar.value = data.data.Health;

			if(data.isDead && deathInfo)
            {
				deathInfo.SetActive(true);
            }
		}
	}
}
