/*
 * Saved progress of one quest as XML attributes: its step number, where 0 means not started, and a
 * free-form data string.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	[Serializable]
	public class QuestState
	{
		[XmlAttribute("step")]
		public int step;

		[XmlAttribute("adata")]
		public string addData;

		public QuestState() { step = 0; addData = ""; }

		public QuestState(int s) { step = s; addData = ""; }

        public bool started{
            get { return step > 0; }
        }
	}
} // ns PRIVIVAN.Model
