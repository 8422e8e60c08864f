/*
 * Saves and reads string settings in the Android shared preferences file "NEUSP", opened in
 * multi-process mode, with both calls running on a thread-pool thread. The service-bus sender
 * reads keys such as SRNummer and DebugSwitch through Vretrieveset.
 */
using System;
using System.Text;
using Android.Content;
using Android.Graphics;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Essentials;

namespace AlvaVel.Services
{
    class BWWJutilitys
    {
        private object thisLock = new object();
        
        public async Task<bool> Vsaveset(string VarName, string value)
         {
            return await Task.Run(() => {

                // The lock belongs to the instance, so it only orders writes made through the same
                // object.
                lock (thisLock)
                {
                    ISharedPreferencesEditor ed;

                    ed = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit();

                    ed.PutString(VarName, value);
                    // Apply queues the write in the background, while the Commit that follows
                    // writes synchronously.
                    ed.Apply();
                    ed.Commit();
                    ed.Dispose();

                    return true;
                }
            });
        }

        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() => {
                // Returns null when the key has never been saved.
                return Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).GetString(VarName, null);
            });
        }
 
    }
}
