/*
 * Loads monster definitions from monster.xml, under a "monsters" root, into NPCDefinition.repo.
 * OnInitializeLoading must run before OnLoadIncremental, because the latter writes into the repo
 * the former creates. Each incremental file adds its monster elements keyed by monsterid through
 * AddIncremental, and finalizing logs the total count.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace PRIVIVAN.Model {
	public class NPCDefinitionLoader : AbstractSettingsLoader
	{
		protected override string DataFile { get { return "monster.xml"; } }
		protected override string RootNode { get { return "monsters"; } }

		protected override void OnInitializeLoading() {
			// A non-null repo means definitions were already loaded, so a second load throws.
			if (NPCDefinition.repo != null) {
				throw new System.Exception("NPC Definitions already loaded. Not loading twice.");
			}

			NPCDefinition.repo = new Dictionary<int,NPCDefinition>();
		}

		protected override void OnLoadIncremental (ContentType contentType, XmlNode root, string fullFilePath) {

			foreach (XmlNode monster in root.SelectNodes("monster")) {
				var newMonster = new NPCDefinition(monster);
				AddIncremental(NPCDefinition.repo, newMonster.monsterid, newMonster, contentType, fullFilePath);
			}
		}

		protected override void OnFinalizeLoading() {
			Debug.Log("Read " + NPCDefinition.repo.Count + " Monsters");
		}
	}
}
