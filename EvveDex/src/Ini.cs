/*
 * Reads and writes string values in a Windows INI file through the kernel32 profile functions,
 * always using the file path given to the constructor.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace EvveDex
{
    class Ini
    {
      

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath); 
        [DllImport("kernel32")] 
        private static extern int GetPrivateProfileString (string section, string key,string def, System.Text.StringBuilder retVal, int size, string filePath);


        private string sPath = null;

        public  Ini(string path )
        { 
            sPath = path;

        }



        public  void  Writue(string section, string key, string value)
        {

            WritePrivateProfileString(section, key, value, sPath); 
        
        }



        /// <summary>
        /// Returns the value for section and key, or an empty string when it is absent; the
        /// 255-character buffer limits how much of a long value comes back.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(section, key, "", temp, 255, sPath);
            return temp.ToString();
        
            
        }

    }

}
