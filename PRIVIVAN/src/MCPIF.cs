/*
 * Static bridge through which model code calls into the game layer via delegates the host assigns.
 * These cover logging, messages, dice logs, portrait loading, character updates, the clock and the
 * current party. The void wrappers do nothing while their delegate is unset, and cp returns null
 * instead.
 */
using UnityEngine;

public static class MCPIF
{
    public delegate float floatcb();
    public delegate bool justdoit();
    public delegate bool justdoitbool(bool doit);
    public delegate void justplaindoit();
    public delegate void loadtexcb(string filepath, PRIVIVAN.Model.PlayerCharacter target);
    public delegate void logcb(string text);
    public delegate void logconsolecb(string text, PRIVIVAN.ConsoleLogType logtype);
    public delegate long longcb();
    public delegate PRIVIVAN.Model.Party partycb();
    public delegate PRIVIVAN.Model.PRIVIVANTime timecb();

    public static loadtexcb loadCharpicTextureCB;
    public static logcb logErrorCB;
    public static logcb logWarningCB;
    public static logcb logMessageCB;
    public static logconsolecb logDiceCB;
    public static logcb showMessageCB;
    public static justdoitbool checkPartyDeath;
    public static justplaindoit needCharacterUpdateCB;
    public static floatcb getCurrentTime;
    public static longcb getCurrentTimeL;
    public static partycb getCurrentParty;
    public static PRIVIVAN.Model.DifficultySetting diff;

    public static void loadCharpicTexture(string filepath, PRIVIVAN.Model.PlayerCharacter target)
    {
        if (loadCharpicTextureCB != null)
            loadCharpicTextureCB(filepath, target);
    }

    public static void LogError(string text)
    {
        if (logErrorCB != null)
            logErrorCB(text);
    }

    public static void LogWarning(string text)
    {
        if (logWarningCB != null)
            logWarningCB(text);
    }

    public static void Log(string text)
    {
        if (logMessageCB != null)
            logMessageCB(text);
    }

    public static void showMessage(string text)
    {
        if (showMessageCB != null)
        {
            showMessageCB(text);
            return;
        }
        // Without a display callback the text still reaches the Unity console as a warning.
        Debug.LogWarning("unable to display model:showmessage with message '" + text + "'");
    }

    public static void LogDiceroll(string text, PRIVIVAN.ConsoleLogType logtype = PRIVIVAN.ConsoleLogType.general)
    {
        if (logDiceCB != null)
            logDiceCB(text, logtype);
    }

    public static void needCharacterUpdate()
    {
        if (needCharacterUpdateCB != null)
            needCharacterUpdateCB();
    }

    /// <summary>
    /// Unlike the void wrappers, the clock properties call their delegates without a null check, so
    /// reading them before getCurrentTime or getCurrentTimeL is assigned throws
    /// NullReferenceException.
    /// </summary>
    public static float currentTime
    {
        get
        {
            return getCurrentTime();
        }
    }

    public static long currentTimeL
    {
        get
        {
            return getCurrentTimeL();
        }
    }

    public static PRIVIVAN.Model.PRIVIVANTime ctime
    {
        get
        {
            // Builds a fresh PRIVIVANTime from the float clock on every read, so it needs
            // getCurrentTime assigned too.
            return new PRIVIVAN.Model.PRIVIVANTime(currentTime);
        }
    }

    public static PRIVIVAN.Model.Party cp
    {
        get
        {
            if (getCurrentParty != null)
                return getCurrentParty();
            return null;
        }
    }
}
