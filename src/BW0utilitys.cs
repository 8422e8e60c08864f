/*
 * Stores and reads string settings by name in the shared preferences file NEUSP, each on a
 * thread-pool task; writes are serialized by a lock per instance, reads are not, and a missing
 * name reads as null.
 */
using Android.Content;
using System;
using System.Text;
using Android.App;
using System.Threading.Tasks;

namespace AlvaVel
{
    class BW0utilitys
    {
        object thisLock = new();

        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() => {
                lock (thisLock)
                {
                    ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit();
                    editor.PutString(VarName, value);
                    // Apply writes in the background, then Commit writes synchronously.
                    editor.Apply();
                    editor.Commit();
                    editor.Dispose();
                    return true;
                }
            });
        }
        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() => {
                return Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).GetString(VarName, null);
            });
        }
    }
}
