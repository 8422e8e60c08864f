/*
 * Stores and reads string settings in the shared-preferences file "NEUSP", opened in multi-process
 * mode, off the calling thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AlvaVel;
using AlvaVel.Services;
using System;
using System.Threading.Tasks;

namespace AlvaVel.Services
{
    class BWSUSutilitys
    {
        public BWSUSutilitys()
        {
        }
        /// <summary>
        /// Per instance, so it orders writes only through the same BWSUSutilitys object.
        /// </summary>
        object thisLock = new object();

        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() =>
            {
                lock (thisLock)
                {
                    var preferences = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                    var editor = preferences.Edit();
                    editor.PutString(VarName, value);
                    // Apply queues the write to disk; Commit then writes synchronously and returns
                    // once it is stored.
                    editor.Apply();
                    editor.Commit();
                    editor.Dispose();
                    return true;
                }
            });
        }

        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            {
                var preferences = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                // A key that was never saved gives null.
                return preferences.GetString(VarName, null);
            });
        }
    }


}
