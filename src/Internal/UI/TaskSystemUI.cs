/*
 * Lists task titles from a TaskManager in pooled Text objects, refreshed every frame.
 */
using Regret.Core;
using Regret.Core.Controller;
using Regret.Core.TaskSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
	public class TaskSystemUI : MonoBehaviour
	{
		public TaskManager manager;
		public GameObject template;
		public Transform content;
		public List<Text> items;

		private void Start()
		{
			items = new List<Text>();
		}

		private void Update()
		{
			// Runs to the larger of the pool size and the task count. New Texts are made as needed
			// and surplus ones are hidden. Example: 4 Texts with 2 tasks shows 2 titles and hides
			// 2.
			for(int i = 0; i < Mathf.Max(items.Count, manager.tasks.Count); ++i)
            {
				if(i >= items.Count)
                {
					items.Add(Instantiate(template, content).GetComponent<Text>());
                }

				if(i < manager.tasks.Count)
                {
					items[i].gameObject.SetActive(true);
					items[i].text = manager.tasks[i].title;
                }
                else
                {
					items[i].gameObject.SetActive(false);
                }
            }
		}
    }
}
