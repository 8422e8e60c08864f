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
    /// <summary>
    /// Reads and writes the same "NEUSP" preference file as SimpleUpdateService. MultiProcess mode
    /// lets other processes of the app reload it.
    /// </summary>
    class BWSUSutilitys
    {
        public BWSUSutilitys()
        {
        }
        object thisLock = new object();

        /// <summary>
        /// Apply queues an async write; Commit then writes synchronously. The lock covers only this
        /// instance, and each caller creates its own.
        /// </summary>
        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() =>
            {
                lock (thisLock)
                {
                    var _saveset = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                    var _vieweditor = _saveset.Edit();
                    _vieweditor.PutString(VarName, value);
                    _vieweditor.Apply();
                    _vieweditor.Commit();
                    _vieweditor.Dispose();
                    return true;
                }
            });
        }

        /// <summary>
        /// Returns null for keys that were never saved.
        /// </summary>
        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            {
                var _saveset = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                var _returnstring = _saveset.GetString(VarName, null);
                return _returnstring;
            });
        }
    }


}
