/*
 * Represents one save slot by its file name. It opens raw streams on that file inside the platform
 * save folder and passes game payload load, save and delete calls to the platform manager under
 * the same name. It also writes and reads a small metadata header through the save file writer and
 * reader. SaveMetaData and LoadMetaData must keep the same field order. LoadMetaData uses the
 * reader's version to skip fields that older headers lack, so those fields keep their prior
 * values, which are the constructor defaults on a fresh instance.
 */
using System.IO;

public class SaveFileRef
{
    /// <summary>
    /// A fresh slot describes a new game: the single hero "gully" at level "1" and in the party, no
    /// time played, and lastPlayed at -1.
    /// </summary>
    public SaveFileRef(string saveName)
    {
        this.saveName = saveName;
        this.timePlayed = 0;
        this.mapRegionId = "null";
        this.heroes = "gully";
        this.levels = "1";
        this.inParty = "1";
        this.demoMode = false;
        this.storyCompleted = false;
        this.newGamePlus = false;
        this.lastPlayed = -1L;
    }

    public FileStream GetInputStream()
    {
        // FileMode.Open throws if the save file does not exist. The caller owns the returned
        // stream and must dispose it.
        return File.Open(SybeNix.MutliplatformLib.PlatformManager.CombinePath(SybeNix.MutliplatformLib.PlatformManager.Instance.GetSavegameFolder(), this.saveName), FileMode.Open);
    }

    public FileStream GetOutputStream()
    {
        // File.Create truncates any existing file with this name.
        return File.Create(SybeNix.MutliplatformLib.PlatformManager.CombinePath(SybeNix.MutliplatformLib.PlatformManager.Instance.GetSavegameFolder(), this.saveName));
    }

    /// <summary>
    /// This write order is the header layout. Version gates in LoadMetaData assume lastPlayed comes
    /// right after demoMode, followed by the two story flags.
    /// </summary>
    public void SaveMetaData(SaveFileWriter sfw)
    {
        sfw.WriteInt(this.timePlayed);
        sfw.WriteString(this.mapRegionId);
        sfw.WriteString(this.heroes);
        sfw.WriteString(this.levels);
        sfw.WriteString(this.inParty);
        sfw.WriteBool(this.demoMode);
        sfw.WriteLong(this.lastPlayed);
        sfw.WriteBool(this.storyCompleted);
        sfw.WriteBool(this.newGamePlus);
    }

    public void LoadMetaData(SaveFileReader sfr)
    {
        this.timePlayed = sfr.ReadInt();
        this.mapRegionId = sfr.ReadString();
        this.heroes = sfr.ReadString();
        this.levels = sfr.ReadString();
        // Headers before version 85 stored no party string. One "1" is built per comma-separated
        // hero, so heroes "gully,a,b" gives inParty "1,1,1".
        if (sfr.version >= 85)
        {
            inParty = sfr.ReadString();
        }
        else
        {
            int heroAmount = this.heroes.Split(',').Length;
            string[] heroesInPartyList = new string[heroAmount];

            for (int i = 0; i < heroAmount; i++)
                heroesInPartyList[i] = "1";

            this.inParty = string.Join(",", heroesInPartyList);
        }

        this.demoMode = sfr.ReadBool();
        // A version 86 or 87 header has lastPlayed but not the story flags. Older headers leave
        // all three fields unchanged.
        if (sfr.version >= 86)
        {
            this.lastPlayed = sfr.ReadLong();
        }
        if (sfr.version >= 88)
        {
            storyCompleted = sfr.ReadBool();
            newGamePlus = sfr.ReadBool();
        }
        // This is set only when every read above finished without throwing.
        this.metaDataValid = true;
    }

    public byte[] LoadGame(string backupInfo)
    {
        // Both backupInfo and the GlobalVars flag are passed through unchanged.
        return SybeNix.MutliplatformLib.PlatformManager.Instance.LoadGame(saveName, backupInfo, Singleton<BC.GlobalVars>.Instance.debugLoadUnencryptedSaves);
    }

    public void SaveGame(byte[] data, System.Action onSaveCompleted)
    {
        // The encryption choice comes from GlobalVars at call time. onSaveCompleted is handed to
        // the platform manager to invoke.
        SybeNix.MutliplatformLib.PlatformManager.Instance.SaveGame(saveName, data, onSaveCompleted, Singleton<BC.GlobalVars>.Instance.encryptSaves);
    }

    public void DeleteGame(System.Action onSaveDeleted)
    {
        SybeNix.MutliplatformLib.PlatformManager.Instance.DeleteGame(saveName, onSaveDeleted);
    }

    public string saveName;

    public int timePlayed;
    public string mapRegionId;
    public string heroes;
    public string levels;
    /// <summary>
    /// Comma-separated list that matches heroes entry for entry.
    /// </summary>
    public string inParty;
    public bool demoMode;
    /// <summary>
    /// Stays false until LoadMetaData completes.
    /// </summary>
    public bool metaDataValid = false;
    public long lastPlayed;
    public bool storyCompleted;
    public bool newGamePlus;
    public bool valid = true;
}
