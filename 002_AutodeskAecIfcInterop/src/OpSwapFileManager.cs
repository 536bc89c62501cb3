using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Class have all the necessary logic to manage the swap file creation to use UpdateGraphicsForObject() method.
    /// </summary>
    class OpSwapFileManager
    {
        /// <summary>
        /// using the default name if there is any error with the file name.
        /// </summary>
        static String s_DEFAULT_SWAP_NAME = "tbxtmp";

        /// <summary>
        /// extension to the swap file.
        /// </summary>
        static String s_EXTENSION = "swp";

        /// <summary>
        /// An instance of the controller.
        /// </summary>
        private static OpSwapFileManager m_Instance = new OpSwapFileManager();

        /// <summary>
        /// save all the file name and IncrementingString object. According to this map we can increment and update the 
        /// file name as required.
        /// </summary>
        private Dictionary<String, IncrementingString> m_dicSwapFile =
            new Dictionary<string,IncrementingString>();

        /// <summary>
        /// default method is called if there is any issue with file name. using default swap file name s_DEFAULT_SWAP_NAME
        /// IncrementingString object is used to increment this file name without overriding the existing one.
        /// </summary>
        private IncrementingString m_defIncString =
            new IncrementingString(s_DEFAULT_SWAP_NAME, IncrementingString.enFormatStyle.IntOnly, 1, UInt32.MaxValue);

        /// <summary>
        /// This is the list of all the file name.
        /// </summary>
        private IList<String> m_listFileName = new List<String>();

        /// <summary>
        /// Private constructor.
        /// </summary>
        private OpSwapFileManager()
        {
            Initialize();
        }

        /// <summary>
        /// returns the name of the files based on the previous swap file names.
        /// </summary>
        /// <param name="sProposedFullPath">the proposed path with the extension from the background process</param>
        /// <returns>the swap file name</returns>
        public string GetSwapFileName(string sProposedFullPath)
        {
            string sSwapFileName = s_DEFAULT_SWAP_NAME;
            try
            {
                FileInfo fInfo = new FileInfo(sProposedFullPath);
                string sFileName = Path.GetFileNameWithoutExtension(fInfo.Name);
                DirectoryInfo dirInfo = fInfo.Directory;
                sSwapFileName = ValidateFolderFileName(sFileName);

                while (dirInfo != null && !dirInfo.Name.Equals(fInfo.Directory.Root.Name))
                {
                    String sDirName = ValidateFolderFileName(dirInfo.Name);
                    sSwapFileName = sDirName + Path.DirectorySeparatorChar + sSwapFileName;
                    dirInfo = dirInfo.Parent;
                }
                if(dirInfo != null)
                {
                    sSwapFileName = dirInfo.Name + sSwapFileName;
                }                              
            }
            catch (Exception)
            {
                sSwapFileName = s_DEFAULT_SWAP_NAME;
            }
            finally
            {
                sSwapFileName = RegisterSwapFileName(sSwapFileName);
                sSwapFileName = Path.ChangeExtension(sSwapFileName, s_EXTENSION);
                m_listFileName.Add(sSwapFileName);
            }
            return sSwapFileName;
        }

        /// <summary>
        /// This method will cleanup all temporary file created.
        /// </summary>
        public void CleanSwapFiles()
        {
            foreach (String sFile in m_listFileName)
            {
                try
                {
                    if (File.Exists(sFile))
                    {
                        File.Delete(sFile);
                    }
                }
                catch (Exception)
                {
                    
                    //do nothing.
                }
            }
            Initialize();            
        }

        /// <summary>
        /// Initialize all the local data.
        /// </summary>
        public void Initialize()
        {
            m_dicSwapFile.Clear();
            m_listFileName.Clear();           
        }

        /// <summary>
        /// Private methods register the file name.
        /// </summary>
        /// <param name="sSwapFileName">the swap file name to register</param>
        private string RegisterSwapFileName( string sSwapFileName)
        {
            String sSwaphFileInc = String.Empty;
            try
            {
                if (m_dicSwapFile.ContainsKey(sSwapFileName))
                {
                    IncrementingString incString = m_dicSwapFile[sSwapFileName];
                    incString++;
                    m_dicSwapFile[sSwapFileName] = incString;
                    sSwaphFileInc = incString.ToString();
                }
                else
                {
                    IncrementingString incString =
                        new IncrementingString(sSwapFileName, IncrementingString.enFormatStyle.IntOnly, 2, UInt32.MaxValue);
                    m_dicSwapFile.Add(sSwapFileName, incString);
                    sSwaphFileInc = incString.ToString();
                }
            }
            catch (Exception)
            {
                sSwaphFileInc = m_defIncString.ToString();
                m_defIncString++;                
            }
            return sSwaphFileInc;         
        }

        /// <summary>
        /// validate folder name. This is not mandatory but in some file name since it is using the invalid character 
        /// code page translation for the file made it to have invalid characters.
        /// </summary>
        /// <param name="sFolderFileName">name of theRVT file name of the folder name</param>
        /// <returns>the valid folder or file name.</returns>
        private String ValidateFolderFileName(String sFolderFileName)
        {
            String sValidatedName = String.Empty;
            if (String.IsNullOrEmpty(sFolderFileName))
            {
                return sValidatedName;
            }
            //first convert the character stream to ISO-8859-1 and then string.
            Encoding u16 = Encoding.Unicode;
            Encoding lol = Encoding.GetEncoding("iso-8859-1");
            byte[] enc8 = u16.GetBytes(sFolderFileName);
            byte[] uenc8 = Encoding.Convert(u16, lol, enc8);
            sValidatedName = lol.GetString(uenc8);
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach(char ch in invalidFileNameChars)
            {
                sValidatedName = sValidatedName.Replace(ch, '_');
            }
            return sValidatedName;
        }

        /// <summary>
        /// returns an instance of the swap cache manager. this is a singleton object.
        /// </summary>
        /// <returns>returns an instance of the swap file manager</returns>
        public static OpSwapFileManager GetInstance()
        {
            return m_Instance;
        }
    }
}
