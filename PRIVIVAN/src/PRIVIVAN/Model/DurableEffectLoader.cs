/*
 * Loads durable effect definitions from effects.xml, whose root node is effects, into the static
 * DurableEffect.repo dictionary keyed by each effect's intname. Loading first replaces the
 * repository with an empty dictionary. Each incremental file then adds its effect nodes through
 * AddIncremental, and finalization logs the total count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIVIVAN.Model
{
    public class DurableEffectLoader : AbstractSettingsLoader
    {
        protected override string DataFile
        {
            get
            {
                return "effects.xml";
            }
        }

        protected override string RootNode
        {
            get
            {
                return "effects";
            }
        }
        
        protected override void OnInitializeLoading()
        {
            DurableEffect.repo = new Dictionary<string,DurableEffectBase>();
        }

        protected override void OnLoadIncremental(ContentType contentType, System.Xml.XmlNode root, string fullFilePath)
        {
            // The try wraps the whole loop, so one failing effect node stops the rest of that
            // file. Nodes added before it stay in the repository, and the error is only logged.
            try
            {
                DurableEffectBase dur = null;
                System.Xml.XmlNodeList nl = root.SelectNodes("effect");

                foreach (System.Xml.XmlNode nd in nl)
                {
                    dur = new DurableEffectBase(nd);
                    this.AddIncremental<string, DurableEffectBase>(DurableEffect.repo, dur.intname, dur, contentType, fullFilePath);
				}
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error Loading Effects: " + e.Message + " for File " + fullFilePath);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read " + DurableEffect.repo.Count + " effects");
        }
    }
}
