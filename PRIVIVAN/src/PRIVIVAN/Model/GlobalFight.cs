/*
 * Fills the static GlobalFight.repo from globalfights.xml and picks random fights from it. Each
 * loading pass begins by replacing repo with an empty dictionary; each loaded file then adds its
 * "fight" nodes, keyed by name through AddIncremental, and the finished load logs the count.
 * getRandomFight reads repo, so it needs a completed load first. It chooses uniformly among fights
 * whose key begins with the prefix and whose level range fits the average level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using UnityEngine;
using Random = UnityEngine.Random;

namespace PRIVIVAN.Model
{
    /**
     * Represents a random fight of several fights given by an dictionary.
     */
    public class GlobalFightLoader : AbstractSettingsLoader
    {
        protected override string DataFile
        {
            get
            {
                return "globalfights.xml";
            }
        }

        protected override string RootNode
        {
            get
            {
                return "globalfights";
            }
        }

        protected override void OnInitializeLoading()
        {
            GlobalFight.repo = new Dictionary<string, FightDefinition>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            try
            {
                foreach (XmlNode n in root.SelectNodes("fight"))
                {
                    FightDefinition f = new FightDefinition(n, "stone");
                    AddIncremental(GlobalFight.repo, f.name, f, contentType, fullFilePath);
                }
            }
            catch (System.Exception e)
            {
                // An exception stops the rest of this file's fights from being read, but fights
                // already added to repo stay there.
                Debug.LogError("Problem loading Global Fights: " + e.Message + " for File " + DataFile);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read " + GlobalFight.repo.Count + " GlobalFights");
        }
    }

    public class GlobalFight
    {
        public static Dictionary<string, FightDefinition> repo;
        public static int lastChoiceCount { get; private set; }

        public static FightDefinition getRandomFight(string prefix, int avglevel)
        {
            List<FightDefinition> availableFights = new List<FightDefinition>();
            foreach (KeyValuePair<string, FightDefinition> f in repo)
            {
                if (f.Key.StartsWith(prefix))
                {
                    // A fight matches when avglevel lies within levelfrom..levelto, both ends
                    // included (range 3..5 takes 4 but not 6); a fight whose levelfrom and levelto
                    // are both 0 matches any level.
                    if ((f.Value.levelfrom <= avglevel && f.Value.levelto >= avglevel) || (f.Value.levelfrom == f.Value.levelto && f.Value.levelfrom == 0)) availableFights.Add(f.Value);
                }
            }
            // Set before the empty check, so callers can still read a count of 0 after the
            // exception.
            lastChoiceCount = availableFights.Count;
            if (availableFights.Count == 0)
                throw new RPGException("No fights found with prefix " + prefix + " and for avglevel " + avglevel);
            // The int overload of Random.Range excludes its maximum, so the index stays between 0
            // and Count - 1.
            return availableFights[Random.Range(0, availableFights.Count)];
        }
    }
}
