using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The play lists (named lists of entries opened together) of the current data source, kept in PlayLists.xml of
    /// the data source's folder (see <see cref="FileManager.CurrentDataSourceDirectory"/>). Names are unique, ignoring case.
    /// </summary>
    public static class PlayListManager
    {
        private static string FileName => Path.Combine(FileManager.CurrentDataSourceDirectory, "PlayLists.xml");

        public static ConnectionPlayList[] GetPlayLists()
        {
            return Load().OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }

        /// <summary>Saves the play list; an existing list of the same name is replaced only with <paramref name="overwrite"/>.</summary>
        public static bool SavePlayList(ConnectionPlayList playList, bool overwrite = true)
        {
            if (playList == null || string.IsNullOrWhiteSpace(playList.Name))
            {
                return false;
            }

            List<ConnectionPlayList> playLists = Load();
            int index = playLists.FindIndex(p => IsNamed(p, playList.Name));
            if (index >= 0)
            {
                if (!overwrite)
                {
                    return false;
                }

                playLists[index] = playList.Clone();
            }
            else
            {
                playLists.Add(playList.Clone());
            }

            return Save(playLists);
        }

        /// <summary>Stores the changed content of a play list under its name and gives back the stored list.</summary>
        public static ConnectionPlayList EditPlayList(ConnectionPlayList playList)
        {
            if (!SavePlayList(playList, true))
            {
                return null;
            }

            return Load().FirstOrDefault(p => IsNamed(p, playList.Name));
        }

        public static void DeletePlayList(string name)
        {
            List<ConnectionPlayList> playLists = Load();
            if (playLists.RemoveAll(p => IsNamed(p, name)) > 0)
            {
                Save(playLists);
            }
        }

        private static bool IsNamed(ConnectionPlayList playList, string name)
        {
            return string.Equals(playList.Name, name, StringComparison.CurrentCultureIgnoreCase);
        }

        private static List<ConnectionPlayList> Load()
        {
            try
            {
                string fileName = FileName;
                if (!File.Exists(fileName))
                {
                    return new List<ConnectionPlayList>();
                }

                return SerializationManager.LoadObjectFromFile<List<ConnectionPlayList>>(fileName, true) ?? new List<ConnectionPlayList>();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return new List<ConnectionPlayList>();
            }
        }

        private static bool Save(List<ConnectionPlayList> playLists)
        {
            try
            {
                SerializationManager.SaveObjectToFile(FileName, playLists);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return false;
            }
        }
    }
}
