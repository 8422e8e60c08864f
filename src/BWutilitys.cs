/*
 * Stores and reads string settings in the "NEUSP" shared preferences file, opened in multi-process
 * mode, with each call running on a thread-pool task. Vsaveset serializes its writes through a
 * lock; Vretrieveset reads without locking and returns null for a key that was never saved.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.OS;
using Java.IO;
using Java.Lang;

using Environment = System.Environment;
using Net = System.Net;
using AlvaVel.Common;
using Android.App;
using Android.Util;

namespace AlvaVel
{
    class BWutilitys
    {
        /// <summary>
        /// The lock belongs to the instance, so writes made through two different BWutilitys
        /// objects do not exclude each other.
        /// </summary>
        object thisLock = new object();

        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() =>
            {
                lock (thisLock)
                {
                    ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit();
                    editor.PutString(VarName, value);
                    editor.Apply();
                    editor.Commit();
                    editor.Dispose();

                    return true;
                }
            });
        }  // end Vsaveset

        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            {
                ISharedPreferences prefs = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                return prefs.GetString(VarName, null);
            });
        } // end Vretrieveset

    }
}
