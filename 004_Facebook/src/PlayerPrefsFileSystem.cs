/*
 * Keeps numbered save slots inside Unity's PlayerPrefs. Each slot is a group of string keys
 * prefixed "FILE_<n>_" holding a description, the main contents, up to three extra strings and a
 * creation time, and "FILES_MAX_INDEX" bounds the scan over slot numbers. Callers address slots by
 * sorted position, not by n: _UpdateInternalFiles rebuilds a cached list ordered by creation time
 * and maps each position back to its n. Every write sets isDirty, so the next public call rebuilds
 * the cache before indexing into it. Changes are flushed to disk with PlayerPrefs.Save.
 */
using UnityEngine;

using System;
using System.Collections.Generic;


public static class PlayerPrefsFileSystem {
    private class InternalFile {
        /// <summary>
        /// The n in the "FILE_n_" key prefix; it stays the same when other slots are deleted.
        /// </summary>
        public int playerPrefsIndex;

        /// <summary>
        /// Position in internalFiles after sorting by createTime; this is the index the public
        /// methods accept.
        /// </summary>
        public int sortedIndex;
        public string description;
        public DateTime createTime;
    }


    /// <summary>
    /// Cached view of the slots, valid only while isDirty is false.
    /// </summary>
    private static List<InternalFile> internalFiles;

    private static Comparison<InternalFile> createTimeComparison;


    /// <summary>
    /// Starts true so the first public call loads the list from PlayerPrefs.
    /// </summary>
    private static bool isDirty = true;


    /// <summary>
    /// Position k in the result is the same slot that index k selects in SaveFile, LoadFile and
    /// DeleteFile, as long as nothing is written in between.
    /// </summary>
    public static List<string> GetSavedFiles() {
        _UpdateInternalFiles();

        List<string> results = new List<string>();

        foreach(InternalFile iFile in internalFiles) {
            results.Add(iFile.description);
        }

        return results;
    }

    /// <summary>
    /// index is a sorted position; a value outside 0..Count-1 makes the list indexer throw. A null
    /// extra string leaves the stored value unchanged.
    /// </summary>
    public static void SaveFile(int index, string descriptor, string contents, string additional, string additional2, string additional3) {
        _UpdateInternalFiles();
        InternalFile iFile = internalFiles[index];

        _SaveDescriptor(iFile, descriptor);
        _SaveContents(iFile, contents, additional, additional2, additional3);

        _CommitChanges();
    }

    /// <summary>
    /// Finds the first slot whose description equals licensePlate + "~" + parseID. It returns the
    /// main contents in saveDataSerial and the first extra string in custodianSerial, or sets both
    /// to null and returns false when no slot matches.
    /// </summary>
    public static bool LoadOnline(string licensePlate, string parseID, out string custodianSerial, out string saveDataSerial) {
        _UpdateInternalFiles();


        foreach(InternalFile iFile in internalFiles) {
            if(iFile.description == (licensePlate + "~" + parseID)) {
                saveDataSerial = _LoadContents(iFile);
                custodianSerial = _LoadContentsAdditional(iFile);

                return true;
            }
        }

        custodianSerial = null;
        saveDataSerial = null;

        return false;
    }

    /// <summary>
    /// Overwrites the first slot matching the plate "~" id description, or creates one when none
    /// matches; the second and third extra strings are passed as null, so their stored values are
    /// kept.
    /// </summary>
    public static void SaveOnlineFile(string licensePlate, string parseID, string contents, string additional) {
        _UpdateInternalFiles();

        bool foundExisting = false;
        foreach(InternalFile iFile in internalFiles) {
            if(iFile.description == (licensePlate + "~" + parseID)) {
                _SaveDescriptor(iFile, licensePlate + "~" + parseID);
                _SaveContents(iFile, contents, additional, null, null);

                foundExisting = true;
                break;
            }
        }

        if(!foundExisting) {
            // NewFile rebuilds internalFiles and returns a position in that fresh list, so the
            // lookup on the next line uses current data.
            int i = NewFile();
            InternalFile iFile = internalFiles[i];

            _SaveDescriptor(iFile, licensePlate + "~" + parseID);
            _SaveContents(iFile, contents, additional, null, null);
        }

        _CommitChanges();
    }


    /// <summary>
    /// PlayerPrefs.GetString returns an empty string for a missing key, so a slot with no stored
    /// contents reads as "".
    /// </summary>
    public static string LoadFile(int index) {
        _UpdateInternalFiles();
        InternalFile iFile = internalFiles[index];

        return _LoadContents(iFile);
    }

    public static string LoadAdditionalFile(int index) {
        _UpdateInternalFiles();
        InternalFile iFile = internalFiles[index];

        return _LoadContentsAdditional(iFile);
    }

    public static string LoadAdditional2File(int index) {
        _UpdateInternalFiles();
        InternalFile iFile = internalFiles[index];

        return _LoadContentsAdditional2(iFile);
    }

    public static string LoadAdditional3File(int index) {
        _UpdateInternalFiles();
        InternalFile iFile = internalFiles[index];

        return _LoadContentsAdditional3(iFile);
    }




    /// <summary>
    /// Removes every key of the slot and lowers FILES_MAX_INDEX. After the rebuild, the slots that
    /// sorted after it move down one position.
    /// </summary>
    public static void DeleteFile(int index) {
        _UpdateInternalFiles();
        InternalFile iFile = internalFiles[index];

        _DeleteFile(iFile);

        _CommitChanges();
    }

    /// <summary>
    /// Tries only numbers one above a used slot number and takes the lowest free one. Used {0,1,3}
    /// gives candidates 1 (taken), 2 and 4, so 2 is chosen; used {2} gives 3, so a gap below the
    /// lowest slot is not reused. With no slots the choice falls back to 0.
    /// </summary>
    public static int NewFile() {
        _UpdateInternalFiles();
        int candidate = -1;


        foreach(InternalFile iFile in internalFiles) {
            int i = iFile.playerPrefsIndex;
            int candidatePPIndex = 1 + i;


            if(!_FileExistsPPIndex(candidatePPIndex)) {
                if((candidatePPIndex < candidate) || candidate == -1) {
                    candidate = candidatePPIndex;
                }
            }
        }


        if(candidate == -1) {
            candidate = 0;
        }

        isDirty = true;
        int sortedIndex = _CreateFileWithPPIndexReturnSortedIndex(candidate);
        _CommitChanges();

        return sortedIndex;
    }



    /// <summary>
    /// GetInt returns 0 when "FILES_MAX_INDEX" is absent, so number 0 is always checked. A number
    /// counts as a slot only if its description key exists.
    /// </summary>
    private static void _UpdateInternalFiles() {
        if(!isDirty) {
            return;
        }

        int maxIndex = PlayerPrefs.GetInt("FILES_MAX_INDEX");


        internalFiles = new List<InternalFile>();


        for(int i = 0;i <= maxIndex;i++)
        {
            if(PlayerPrefs.HasKey("FILE_" + i + "_DESCRIPTION")) {
                InternalFile iFile = new InternalFile();
                // The time is written in the culture of its day; one that does not parse under
                // today's culture reads as the earliest time and sorts first.
                DateTime.TryParse(PlayerPrefs.GetString("FILE_" + i + "_CREATE_TIME"), out iFile.createTime);
                iFile.description    = PlayerPrefs.GetString("FILE_" + i + "_DESCRIPTION");
                iFile.playerPrefsIndex = i;

                internalFiles.Add(iFile);
            }
        }

        // List.Sort is not stable, so slots with equal creation times may change order between
        // rebuilds.
        internalFiles.Sort(new Comparison<InternalFile>(
            delegate(InternalFile x, InternalFile y) {
                return x.createTime.CompareTo(y.createTime);
            }
        ));

        for(int j = 0;j < internalFiles.Count;j++) {
            internalFiles[j].sortedIndex = j;
        }


        isDirty = false;
    }


    private static void _SaveDescriptor(InternalFile file, string descriptor) {
        int i = file.playerPrefsIndex;

        PlayerPrefs.SetString("FILE_" + i + "_DESCRIPTION", descriptor);


        isDirty = true;
    }

    private static void _SaveContents(InternalFile file, string contents, string additional, string additional2, string additional3) {
        int i = file.playerPrefsIndex;

        PlayerPrefs.SetString("FILE_" + i + "_CONTENTS", contents);

        if(additional != null) {
            PlayerPrefs.SetString("FILE_" + i + "_CONTENTS_ADDITIONAL", additional);
        }

        if(additional2 != null) {
            PlayerPrefs.SetString("FILE_" + i + "_CONTENTS_ADDITIONAL_2", additional2);
        }

        if(additional3 != null) {
            PlayerPrefs.SetString("FILE_" + i + "_CONTENTS_ADDITIONAL_3", additional3);
        }



        isDirty = true;
    }

    private static string _LoadContents(InternalFile file) {
        int i = file.playerPrefsIndex;

        return PlayerPrefs.GetString("FILE_" + i + "_CONTENTS");
    }

    private static string _LoadContentsAdditional(InternalFile file) {
        int i = file.playerPrefsIndex;

        return PlayerPrefs.GetString("FILE_" + i + "_CONTENTS_ADDITIONAL");
    }

    private static string _LoadContentsAdditional2(InternalFile file) {
        int i = file.playerPrefsIndex;
        return PlayerPrefs.GetString("FILE_" + i + "_CONTENTS_ADDITIONAL_2");
    }

    private static string _LoadContentsAdditional3(InternalFile file) {
        int i = file.playerPrefsIndex;
        return PlayerPrefs.GetString("FILE_" + i + "_CONTENTS_ADDITIONAL_3");
    }



    /// <summary>
    /// Sets FILES_MAX_INDEX to the highest number among the other cached slots: deleting 5 from
    /// {0,2,5} gives 2, and deleting the last slot gives 0. This depends on internalFiles being
    /// current, which each public caller ensures by calling _UpdateInternalFiles first.
    /// </summary>
    private static void _DeleteFile(InternalFile file) {
        int i = file.playerPrefsIndex;


        PlayerPrefs.DeleteKey("FILE_" + i + "_DESCRIPTION");
        PlayerPrefs.DeleteKey("FILE_" + i + "_CONTENTS");
        PlayerPrefs.DeleteKey("FILE_" + i + "_CONTENTS_ADDITIONAL");
        PlayerPrefs.DeleteKey("FILE_" + i + "_CONTENTS_ADDITIONAL_2");
        PlayerPrefs.DeleteKey("FILE_" + i + "_CONTENTS_ADDITIONAL_3");
        PlayerPrefs.DeleteKey("FILE_" + i + "_CREATE_TIME");

        int candidate = -1;
        foreach(InternalFile iFile in internalFiles) {
            int j = iFile.playerPrefsIndex;

            if(j == i) {
                continue;
            }

            if(j > candidate) {
                candidate = j;
            }
        }

        if(candidate < 0) {
            candidate = 0;
        }



        PlayerPrefs.SetInt("FILES_MAX_INDEX", candidate);


        isDirty = true;
    }

    private static bool _FileExistsPPIndex(int ppIndex) {
        return (PlayerPrefs.HasKey("FILE_" + ppIndex + "_DESCRIPTION"));
    }

    private static int _CreateFileWithPPIndexReturnSortedIndex(int ppIndex) {
        // The current-culture UTC string written here is the sort key that _UpdateInternalFiles
        // parses back.
        PlayerPrefs.SetString("FILE_" + ppIndex + "_CREATE_TIME", DateTime.UtcNow.ToString());

        // The placeholder description makes the slot count as existing for _FileExistsPPIndex and
        // for the scan.
        PlayerPrefs.SetString("FILE_" + ppIndex + "_DESCRIPTION", "<new>");


        int maxIndex = PlayerPrefs.GetInt("FILES_MAX_INDEX");
        // Only raises the bound; creating a slot below the current maximum leaves it unchanged.
        if(ppIndex >= maxIndex) {
            PlayerPrefs.SetInt("FILES_MAX_INDEX", ppIndex);
        }


        _CommitChanges();


        isDirty = true;
        // Forces a rebuild so the new slot's sorted position can be found by its number; -1 means
        // it did not appear in the scan.
        _UpdateInternalFiles();

        for(int i = 0;i < internalFiles.Count; i++) {
            if(internalFiles[i].playerPrefsIndex == ppIndex) {
                return i;
            }
        }

        return -1;
    }

    private static void _CommitChanges() {
        PlayerPrefs.Save();
    }
}
