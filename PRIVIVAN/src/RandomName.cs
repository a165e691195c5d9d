/*
 * Builds random character names from numbered localization keys such as "name_male_7". It redraws
 * until Get returns real text instead of echoing the key. generateCharName picks one requested
 * type at random and routes to the dwarf, standard or generic builder. Each builder draws two
 * parts, with a retry budget of 100 shared by both loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;

using UnityEngine;

public class RandomName
{
    /// <summary>
    /// Range(0, count) with ints gives 0..count-1, so indices run 0–29 here and 0–19 for other name
    /// types.
    /// </summary>
    static int femalenamecount = 30;
    static int malenamecount = 30;

    static int othernamecount = 20;

    public static string generateName(bool genmale=true, int seed=0)
    {

        int deseed=0;
        // A non-zero seed makes the result repeatable, and the old global seed is restored
        // afterwards. Seed 0 leaves the global generator untouched.
        if (seed != 0)
        {
            deseed = UnityEngine.Random.seed;
            UnityEngine.Random.seed = seed;
        }

        CraftyLocalization loca = CraftyLocalization.instance;

        int tryCount = 100;

        string first_name = genmale ? "name_male" : "name_female";
        string postfix_name = genmale ? "name_postmale" : "name_postfemale";
        int max = genmale ? malenamecount : femalenamecount;

        string rn, rn2, rname;

        // If the shared budget runs out, the raw key, e.g. "name_male_12", is used as the name
        // part.
        do
        {
            rname = string.Format("{0}_{1}",first_name, UnityEngine.Random.Range(0, max));
            rn = loca.Get(rname);
            tryCount--;
        } while ((rname == rn) && (tryCount>0) );

        do
        {
            rname = string.Format("{0}_{1}", first_name, UnityEngine.Random.Range(0, max));
            rn2 = loca.Get(rname);
            tryCount--;
        } while ((rname == rn2) && (tryCount>0));

        if (seed != 0)
        {
            UnityEngine.Random.seed = deseed;
        }

        // The postfix text is attached to the second part without a space.
        return String.Format("{0} {1}{2}", rn, rn2, loca.Get(postfix_name));
    }


    public static string generateCharName(bool genmale, List<string> type)
    {


        string prefix = type[UnityEngine.Random.Range(0,type.Count)];
        // "elf" and "garethi" use prefixed keys such as "elfname_female_3" and "elflastname_8".
        // Any other type string falls back to generateName without a seed.
        switch (prefix)
        {
            case "dwarf":
                return generateDwarfName(genmale);
            case "elf":
            case "garethi":
                return generateStandardName(genmale,prefix);
    
        }

        return generateName(genmale);
    }

    static string generateStandardName(bool genmale,string prefix)
    {
        CraftyLocalization loca = CraftyLocalization.instance;

        string first_name = genmale ? prefix+"name_male" : prefix+"name_female";
        string last_name = prefix + "lastname";

        string result, rn, rname;

        int tryCount = 100;

        do
        {
            rname = string.Format("{0}_{1}",first_name, UnityEngine.Random.Range(0, othernamecount));
            result = loca.Get(rname);
            tryCount--;
        } while ((rname == result) && (tryCount>0) );

        do
        {
            rname = string.Format("{0}_{1}",last_name, UnityEngine.Random.Range(0, othernamecount));
            rn = loca.Get(rname);
            tryCount--;
        } while ((rname == rn) && (tryCount>0));

        return String.Format("{0} {1}", result, rn);
        
    }


    static string generateDwarfName(bool genmale)
    {
        CraftyLocalization loca = CraftyLocalization.instance;

        string first_name = genmale ? "dwarfname_male" : "dwarfname_female";
        string result, r2,rname;
        int tryCount = 100;
        do
        {
            rname = string.Format("{0}_{1}",first_name, UnityEngine.Random.Range(0, othernamecount));
            result = loca.Get(rname);
            tryCount--;
        } while ((rname == result) && (tryCount>0) );

        do
        {
            rname = string.Format("{0}_{1}",first_name, UnityEngine.Random.Range(0, othernamecount));
            r2 = loca.Get(rname);
            tryCount--;
        } while ((rname == r2) && (tryCount>0));



        // The layout comes from "dwarffullname_male" or "dwarffullname_female", which receives the
        // two drawn names as format arguments 0 and 1.
        return loca.Get("dwarffullname_"+(genmale ? "" : "fe")+"male", result, r2);
    }


}
