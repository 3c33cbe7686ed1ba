namespace Talrelor.DALLENOR
{
    using System;
    using System.Collections.Specialized;
    using System.IO;

    public class FileFind
    {
        /// <summary>
        /// Shared by every FindFiles call on this instance, including the recursive ones, so
        /// results pile up across calls.
        /// </summary>
        StringCollection fileList = new StringCollection();

        /// <summary>
        /// Creates an instance of the FileFind class.
        /// </summary>
        public FileFind()
        {
        }
        
        /// <summary>
        /// Function to return all files in a directory (and its subdirectories).
        /// </summary>
        /// <param name="path">Path to the directory that will be searched.</param> 
        /// <param name="searchPattern">Filter for search.  Use "*.*" for all files</param>
        /// <returns>The collection of files that were found.</returns>
        public StringCollection FindFiles(string path,  string searchPattern)
        {
            // Any exception, such as a denied folder, ends the search of this folder only: each
            // subfolder is searched by a call of its own, and the caller goes on with the next one.
            try
            {
                // No separator is inserted here, so path must end with one for an exact file name
                // to match directly.
                if (File.Exists(path + searchPattern))
                {
                    fileList.Add(path + searchPattern);
                    return fileList;
                }
                // Get all the sub-directories
                string[] dirs = Directory.GetDirectories(path);

                // Get all the files in those directories.
                foreach (string directory in dirs)
                {
                    // The return value is ignored because the call adds each subfolder's files,
                    // and its subfolders', into the same fileList.
                    FindFiles(directory, searchPattern);
                    if (directory.Length == 0)
                        return null;
                }

                // Look in the root folder too.
                string[] files = Directory.GetFiles(path, searchPattern);
                foreach (string file in files)
                {
                    fileList.Add(file);
                }
            }
            catch (System.Exception)
            {
            }
            return fileList;
        }        
    }
}
