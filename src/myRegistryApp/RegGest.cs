/*
 * Stores, reads and deletes string values under a subkey path of HKEY_LOCAL_MACHINE, trimming the
 * text. Each method opens the key itself and reports failure through its return value, not through
 * exceptions.
 */
using System;
using Microsoft.Win32;

namespace myRegistryApp
{
    class RegGest
    {
        public RegGest()
        {

        }

        // Distruttore
        ~RegGest()
        {
        }
        /// <summary>
        /// Opens the key for writing and creates it if missing. Any exception, such as denied
        /// access, returns false. The finally block closes the key on every path.
        /// </summary>
        public bool setValue(string myPathReg, string valueCode, string value)
        {
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(myPathReg, true);

                if (key == null)
                {
                    // cosi crea la chiave.
                    key = Registry.LocalMachine.CreateSubKey(myPathReg);
                }

                key.SetValue(valueCode, value.Trim());
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }

        }

        /// <summary>
        /// Returns the trimmed value as text, or "" when the key or value is missing or reading
        /// throws.
        /// </summary>
        public string getValue(string myPathReg, string valueCode)
        {
            string value = "";

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(myPathReg, false);

                if (key != null)
                {

                    if (key.GetValue(valueCode) != null)
                    {

                        value = key.GetValue(valueCode).ToString().Trim();
                    }

                    key.Close();
                }

            }
            catch
            {
                value = "";

            }

            return value;
        }

        /// <summary>
        /// Returns true whenever the key opens, even if the value did not exist. Returns false when
        /// the key is missing or an exception occurs.
        /// </summary>
        public bool deleteValue(string myPathReg, string valueCode)
        {
            bool Rs = false;

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(myPathReg, true);

                if (key != null)
                {
                    if (key.GetValue(valueCode) != null)
                    {
                        key.DeleteValue(valueCode);
                    }
                    key.Close();
                    Rs = true;
                }

            }
            catch
            {
                Rs = false;
            }


            return Rs;
        }
    }
}
