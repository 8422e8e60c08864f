/*
 * Keeps app settings as strings in one shared-preferences file, "NEUSP", mirrors them into
 * config.xml in the app data directory, and copies selected values into static fields of
 * VariablenPublic at startup. InitializeApp is the main entry point: it builds a device identifier
 * from network hardware addresses, seeds defaults on a first run, loads licence values through
 * ReadLizenz, and on a first run calls VcheckConsistency(true). VcheckConsistency compares
 * config.xml with the preferences; on a mismatch it writes a dump log through VwriteDumpFile,
 * restores missing keys from the XML, and sends the log on through VDumpSaveToInternet. Settings
 * are read and written through Vretrieveset and Vsaveset, which return null for a missing key and
 * serialize writes on one lock.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AlvaVel.Common;
using Java.Net;
using Java.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;


namespace AlvaVel.Helpers
{
    /// <summary>
    /// Each instance has its own lock, so Vsaveset calls are serialized only among calls on the
    /// same instance, not across separate utilitys objects.
    /// </summary>
    class utilitys
    {
        /// <summary>
        /// Held by Vsaveset around edit and commit; Vretrieveset reads without it, and the direct
        /// editor writes in InitializeApp do not take it.
        /// </summary>
        private object thisLock = new Object();

        /// <summary>
        /// Returns the hardware address of the first interface that reports a non-empty one, as
        /// uppercase hex pairs joined by colons; bytes 0x0A,0x1B give "0A:1B". If no interface has
        /// an address, or enumeration throws, it falls back to a random ten-digit number.
        /// </summary>
        private string GetMacAddress()
        {
            try
            {
                var networkInterfaces = Java.Net.NetworkInterface.NetworkInterfaces;
                // Collections.List turns the Java enumeration into a list, so LINQ Cast and ToList
                // can be applied to it.
                var list = Java.Util.Collections.List(networkInterfaces);
                var allInterfaces = list.Cast<Java.Net.NetworkInterface>().ToList();

                foreach (var interfaceClass in allInterfaces)
                {
                    var hardwareAdress = interfaceClass.GetHardwareAddress();

                    if (hardwareAdress != null)
                    {
                        var macAddress = string.Join(":", hardwareAdress.Select(b => b.ToString("X2")));

                        // An interface whose address array is empty yields an empty string here,
                        // and the loop moves on to the next interface.
                        if (macAddress.Length > 0)
                        {
                            return macAddress;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // NextDouble lies in [0,1), so the value lies between 1000000000 and 9999999999; 0.5
            // gives 4500000000 + 1000000000 = 5500000000.
            var random = new Random();

            // Return a random number
            long RandomValue = (long)(random.NextDouble() * 9000000000) + 1000000000;

            return RandomValue.ToString();
        }





        /// <summary>
        /// Runs on a thread-pool thread and writes one string under thisLock. Apply queues an
        /// asynchronous write and Commit then writes synchronously, so the value is on disk when
        /// the task completes. The result is always true.
        /// </summary>
        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() =>
            {
                lock (thisLock)
                {
                // Every method in this class opens the same "NEUSP" file in MultiProcess mode, so
                // a key written here is the same key the other methods read.
                var prefs = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                    var prefEditor = prefs.Edit();
                    prefEditor.PutString(VarName, value);
                    prefEditor.Apply();
                    prefEditor.Commit();
                    prefEditor.Dispose();
                    return true;
                }
            });

        }


        /// <summary>
        /// A missing key reads as null. Callers throughout this class rely on that null to decide
        /// whether to seed a default value.
        /// </summary>
        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                return prefs.GetString(VarName, null);
            });
        }




        /// <summary>
        /// Runs synchronously despite being async and returns a snapshot of every stored entry as
        /// key/value pairs. Callers use its Count as the number of stored settings.
        /// </summary>
        public async Task<List<KeyValuePair<string, object>>> VretrievesetDMP()
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
            return prefs.All.ToList();
        }


        /// <summary>
        /// Overwrites VARDumpLog.log with a time line, the line "Error: Consistency", and one "key
        /// = value" line per preference, each ending in CRLF. VDumpSaveToInternet reads this same
        /// file and needs it to exist.
        /// </summary>
        public async Task<bool> VwriteDumpFile()
        {
            var DumpPrefs = await VretrievesetDMP();
            string ConfigToDump = "";

            if (DumpPrefs.Count() != 0)
            {
                foreach (KeyValuePair<string, object> entry in DumpPrefs)
                {
                    ConfigToDump = ConfigToDump + entry.Key + " = " + entry.Value.ToString() + "\r\n";
                }

            }

            var libraryPath = FileSystem.AppDataDirectory;
            var VARerrorFilePath = System.IO.Path.Combine(libraryPath, "VARDumpLog.log");




            // With a single stored entry GeoStatus = "0", the file holds the time line, then
            // "Error: Consistency", then "GeoStatus = 0".
            var DumpText = $"Time: {DateTime.Now}" + "\r\nError: Consistency\r\n" + ConfigToDump;

            File.WriteAllText(VARerrorFilePath, DumpText);


            return true;
        }




        /// <summary>
        /// Returns true whenever it finishes. Exceptions from reading or parsing config.xml
        /// propagate to the caller.
        /// </summary>
        public async Task<bool> VcheckConsistency(bool saving)
        {
            var appData = FileSystem.AppDataDirectory;
            var ConfigFilePath = System.IO.Path.Combine(appData, "config.xml");

            if(System.IO.File.Exists(ConfigFilePath))
            {
                var ConfigText = System.IO.File.ReadAllText(ConfigFilePath);
                // A file over 20480 characters is deleted, so the check below finds no file and
                // the else branch rebuilds config.xml from the preferences.
                if(ConfigText.Length > 20480)
                {
                    System.IO.File.Delete(ConfigFilePath);
                }
            }


            if (System.IO.File.Exists(ConfigFilePath))
            {
                

                /*
				 *  Check for Configuration Elements - parse config.xml to detect elements
				 */
                var DumpPrefs = await VretrievesetDMP();



                var ConfigText = File.ReadAllText(ConfigFilePath);
                int ConfigLength = ConfigText.Length;
                int Counter = 0;
                int ElementCount = 0;

                List<string> Elements = new List<string>();



                // Slides a two-character window from index 0 to Length-2 and counts each "</". For
                // "<A>1</A><B>2</B>" the count is 2. An empty or one-character file makes the
                // first Substring call throw.
                do
                {
                    if (ConfigText.Substring(Counter, 2).Contains("</"))
                    {
                        ElementCount = ElementCount + 1;
                    }

                    Counter = Counter + 1;
                } while (Counter <= ConfigLength - 2);



                // Counts as consistent when there are as many preferences as closing tags, or
                // exactly one more. With 9 tags, 9 or 10 preferences pass; 8 or 11 do not.
                if ((DumpPrefs.Count() >= ElementCount) && ((DumpPrefs.Count() - ElementCount) < 2))
                {
                    // Saving rewrites the file as a flat run of <key>value</key> pairs with no
                    // root element or whitespace, which is the same shape the tag counting above
                    // expects. With no preferences the file is left as it is.
                    if (saving)
                    {
                        ConfigText = "";
                        if (DumpPrefs.Count() != 0)
                        {
                            foreach (KeyValuePair<string, object> entry in DumpPrefs)
                            {
                                ConfigText = ConfigText + "<" + entry.Key + ">" + entry.Value.ToString() + "</" + entry.Key + ">";
                            }



                            File.Delete(ConfigFilePath);
                            File.WriteAllText(ConfigFilePath, ConfigText);
                        }
                    }

                    return true;
                }
                else
                {
                    // The difference can be negative: 9 tags and 12 preferences store "-3". It is
                    // saved before VwriteDumpFile, so the dump includes DumpDiv itself.
                    await Vsaveset("DumpDiv", (ElementCount - DumpPrefs.Count()).ToString());
                    await VwriteDumpFile();

                    Counter = 0;

                    // Collects the name after every "</" by reading characters up to the next ">".
                    // Duplicate names stay in the list. A "</" with no later ">" makes Substring
                    // run past the end and throw.
                    do
                    {
                        if (ConfigText.Substring(Counter, 2).Contains("</"))
                        {
                           
                            bool read = true;
                            int Pos = Counter;
                            Pos = Pos + 2;
                            string TagName = "";
                            do
                            {
                                string NextChar = ConfigText.Substring(Pos, 1);
                                if (!NextChar.Contains(">"))
                                {
                                    TagName = TagName + NextChar;
                                }
                                else
                                {
                                    Elements.Add(TagName);
                                    read = false;
                                }

                                Pos++;
                            } while (read);

                        }

                        Counter = Counter + 1;


                    } while (Counter <= ConfigLength - 2);


                    Counter = 0;
                    if (Elements.Count() > 0)
                    {
                        // Parsing is given the whole file text and one tag name, and any ">" left
                        // in what it returns is removed.
                        BW0StringParsing Parser = new BW0StringParsing();
                        foreach (string item in Elements)
                        {
                            // Counter advances with the foreach, so Elements[Counter] is always
                            // the same entry as item.
                            string ElementName = Elements[Counter];
                            string Content = Parser.Parsing(ConfigText, Elements[Counter]);



                            if (Content.Contains(">"))
                            {
                                Content = Content.Replace(">", "");
                            }

                                // Only keys absent from the preferences are filled in. A value
                                // already stored is kept over the one in the file.
                                if (await Vretrieveset(ElementName) == null)
                                {
                                    await Vsaveset(ElementName, Content);
                                }




                            Counter = Counter + 1;
                        }
                    }

                    // The upload runs after the restore, and its result does not change the true
                    // returned below.
                    await VDumpSaveToInternet();
                }
            }
            else
            {
              
                // Reached when config.xml is absent, including when it was just deleted for size.
                // The file is built from the preferences in the same <key>value</key> form. Write
                // errors are swallowed, and nothing is written when there are no preferences.
                var DumpPrefs = await VretrievesetDMP();
                

                string ConfigToDump = "";

                if (DumpPrefs.Count() != 0)
                {
                    foreach (KeyValuePair<string, object> entry in DumpPrefs)
                    {
                        ConfigToDump = ConfigToDump + "<" + entry.Key + ">" + entry.Value.ToString() + "</" + entry.Key + ">";
                    }



                    try
                    {
                        File.WriteAllText(ConfigFilePath, ConfigToDump);
                    }
                    catch { }

                }

            }

            return true;
        }




        /// <summary>
        /// Returns true without uploading when DebugSwitch contains "0" ("0" and "10" both match).
        /// It proceeds when the key is missing or holds something like "1". It returns false when
        /// VARDumpLog.log does not exist.
        /// </summary>
        public async Task<bool> VDumpSaveToInternet()
        {
            var DebugOn = await Vretrieveset("DebugSwitch");
            if (DebugOn != null)
            {
                if (DebugOn.Contains("0"))
                {
                    return true;
                }
            }

            

            Services.BWSUSAzureServices _Azure = new Services.BWSUSAzureServices();
            var libraryPath = FileSystem.AppDataDirectory;
            
            var VARerrorFilePath = System.IO.Path.Combine(libraryPath, "VARDumpLog.log");

            if (!File.Exists(VARerrorFilePath))
            {
                return false;
            }
            var VARerrorText = File.ReadAllText(VARerrorFilePath);

           var DeviceUDIDLocal = "";
            var DeviceUDID = await Vretrieveset("DeviceID");

            if (DeviceUDID != null)
            {
                DeviceUDIDLocal = DeviceUDID;
            }
            else
            {
                DeviceUDIDLocal = "NOT SET";
            }

            // Produces names like VAR-<DeviceID>-<ticks>.log, or VAR-NOT SET-<ticks>.log without a
            // stored ID. ReportName is the same name without ".log".
            string CopyFileName = "VAR-" + DeviceUDIDLocal + "-" + DateTime.UtcNow.Ticks.ToString() + ".log";

            string ReportName = System.IO.Path.GetFileNameWithoutExtension(CopyFileName);


            // copy file to a name with the DeviceID
            var CopyFilePath = System.IO.Path.Combine(libraryPath, CopyFileName);
            // The copy overwrites any file of that name. The copy is what gets uploaded and later
            // deleted, while the original log stays until the reply check below passes.
            File.Copy(VARerrorFilePath, CopyFilePath, true);







            string UploadReply = "unknown";


            /*
             * Upload file to webservice
             */
            int ErrCodeMobil = 0;
            // A failure here leaves UploadReply "unknown", so the original log is kept, and counts
            // as an HTTP error, so the per-device copy is kept too and the result is false.
            try
            {
                string RemoteURI = "https://www.portal.example:443/AppSender/upload/upload.aspx";
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new System.Net.NetworkCredential("<WEB_UPDATE_USER>", "<WEB_UPDATE_PASSWORD>");
                    // WebClient.UploadFile sends the file as a multipart form POST.
                    // BitConverter.ToString renders the reply as hyphen-separated hex, so bytes
                    // 0x0D,0x0A become "0D-0A".
                    byte[] Reply = client.UploadFile(RemoteURI, "POST", CopyFilePath);
                    UploadReply = BitConverter.ToString(Reply);
                }
            }
            catch
            {
                ErrCodeMobil = 1;
            }


            /*
            * Upload Data with POST and BasicAuth to WebService
            */

            try
            {
                string baseUri = "https://www.portal.example/AppSender/ErrReport.aspx";

                // The report name goes in the ErrorText query value, while the request body only
                // carries the text set below.
                baseUri = baseUri + "?ErrorText=" + ReportName;

                using HttpClient httpClient = new HttpClient
                {
                    DefaultRequestHeaders =
                    {
                        Accept = { new MediaTypeWithQualityHeaderValue("application/json")}
                    }
                };
                string authInfo = string.Format("{0}:{1}", "<WEB_UPDATE_USER>", "<WEB_UPDATE_PASSWORD>");
                authInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authInfo);


                // The body is the literal text "ErrorReport". The identifying report name travels
                // in the query string.
                StringContent DataToSend = new StringContent("ErrorReport", Encoding.UTF8);

                var response = await httpClient.PostAsync(baseUri, DataToSend);


                // EnsureSuccessStatusCode throws HttpRequestException on a non-success status,
                // which is caught below as code 1. On success it returns the response, and its
                // text form is checked for "Ok" or "OK".
                if (response.EnsureSuccessStatusCode().ToString().Contains("Ok") || response.EnsureSuccessStatusCode().ToString().Contains("OK"))
                {
                    await _Azure.CreateServiceBusMSG("Send-Result ErrorReport: " + response.EnsureSuccessStatusCode().ToString(), "debug");

                    // The original log is deleted only when the first upload's hex reply contains
                    // this fixed byte sequence. Any other reply, or the "unknown" left by a failed
                    // upload, keeps the log for a later attempt.
                    if ((UploadReply.Contains("0D-0A-3C-68-74-6D-6C-3E-0D-0A-3C-62-6F-64-79-3E-0D-0A-3C-70-3E-20-55-70-6C-6F-61-64-20-63-6F-6D-70-6C-65-74-65-2E-20-3C-2F-70-3E-0D-0A-3C-2F-62-6F-64-79-3E-0D-0A-3C-2F-68-74-6D-6C-3E")))
                    {

                        File.Delete(VARerrorFilePath);
                    }
                }
                else
                {
                    await _Azure.CreateServiceBusMSG("Send-Result ErrorReport: fehlerhaft: " + response.EnsureSuccessStatusCode().ToString(), "debug");
                }

                // The whole dump text is also sent as a debug service-bus message, whichever
                // branch ran above.
                await _Azure.CreateServiceBusMSG("DumpReport: " + VARerrorText, "debug");
            }
            catch (HttpRequestException ex)
            {
                ErrCodeMobil = 1;
            }
            catch (Java.Net.ConnectException iex)
            {
                ErrCodeMobil = 2;
            }
            catch (Exception ex)
            {
                // Any exception other than the two above returns false at once, skipping the
                // switch, so the per-device copy is kept.
                return false;
            }

            // Codes 1 and 2 send the same message and return false, keeping the copy. Code 0 means
            // both steps completed, so the copy is deleted. A failed file upload sets code 1 even
            // if the later POST succeeded.
            switch (ErrCodeMobil)
            {
                case 1:
                    await _Azure.CreateServiceBusMSG("ErrorReport:  Data not send - HTTP Request Exception", "debug");
                    return false;
                case 2:
                    await _Azure.CreateServiceBusMSG("ErrorReport:  Data not send - HTTP Request Exception", "debug");
                    return false;
                default:
                    File.Delete(CopyFilePath);
                    break;

            }

            return true;
        }








        /// <summary>
        /// The writer is deliberately not disposed, because disposing a StreamWriter closes the
        /// underlying MemoryStream. Position is reset to 0 so a reader starts at the first byte.
        /// The caller owns and disposes the returned stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }


        /// <summary>
        /// Does no work and always returns true.
        /// </summary>
        public async Task<bool> AAAInitializeApp()
        {

            return true;

        }

        /// <summary>
        /// The order of steps matters: the device ID is set first, then first-run defaults, then
        /// licences, then missing keys are back-filled, and config.xml is written last so it
        /// captures every seeded key.
        /// </summary>
        public async Task<bool> InitializeApp()
        {

            /*
             * Generate UDIO
             */
            string DeviceMac = "";
            try
            {
                var networkInterfaces = Java.Net.NetworkInterface.NetworkInterfaces;
                var list = Java.Util.Collections.List(networkInterfaces);

                // Unlike GetMacAddress, each interface with a non-null address overwrites
                // DeviceMac, so the last one wins. An empty address array makes Remove(-1) throw,
                // which lands in the catch and yields the tick count.
                foreach (Java.Net.NetworkInterface nic in list)
                {
                    byte[] macAdress = nic.GetHardwareAddress();
                    if (macAdress != null)
                    {
                        StringBuilder MacText = new StringBuilder();
                        foreach (byte b in macAdress)
                        {
                            MacText.Append((b & 0xFF).ToString("X2") + ":");
                        }
                        // Drops the trailing colon: "0A:1B:" becomes "0A:1B".
                        DeviceMac = MacText.ToString().Remove(MacText.Length - 1);



                    }
                }




            }
            catch
            {
                DeviceMac = DateTime.UtcNow.Ticks.ToString();
            }


            // Anything under 8 characters, such as "" when no interface had an address, is
            // replaced by the current UTC tick count. Otherwise colons are stripped, so
            // "0A:1B:2C:3D:4E:5F" becomes "0A1B2C3D4E5F".
            if (DeviceMac.Length < 8)
            {
                DeviceMac = DateTime.UtcNow.Ticks.ToString();
            }
            else
            {
                DeviceMac = DeviceMac.Replace(":", "");
            }
            var UniqueDevice = GetMacAddress();


            var UseDevName = false;
            var StoredDeviceID = await Vretrieveset("DeviceID");
            if (StoredDeviceID == null)
            {
                UseDevName = false;
            }
            else
            {
                                UseDevName = true;
            }



           

            // A stored DeviceID always wins, which keeps the identifier stable across restarts
            // even when interfaces or the random fallback change.
            if (UseDevName)
            {
                VariablenPublic.DeviceHardwareID = StoredDeviceID;
            }
            else
            {
                // For a single interface this gives something like
                // "0A1B2C3D4E5F-0A:1B:2C:3D:4E:5F". The part after the dash comes from the first
                // interface, not the last.
                VariablenPublic.DeviceHardwareID = DeviceMac + "-" + GetMacAddress().ToUpper();
            }








            /*
             * Initialize Shared Preferences - required for every app instantiate
             */
            if (await Vretrieveset("FileMessageID") == null)
            {
                // Written through its own editor with Commit, outside Vsaveset and its lock. It is
                // seeded only when FileMessageID is missing.
                var prefs = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                var prefEditor = prefs.Edit();
                prefEditor.PutString("FileMessageID", "0");
                await Task.Delay(100);
                prefEditor.Commit();
                await Task.Delay(100);
            }


            //
            //===> Check for first initialization at first time or check for config-file
            //
            bool FirstInit = false;

            // A first run is assumed when config.xml is missing or DualSIM has never been stored.
            // Either one on its own triggers all of the seeding below.
            if (System.IO.File.Exists(System.IO.Path.Combine(FileSystem.AppDataDirectory, "config.xml")))
            {
                FirstInit = false;
            }
            else
            {
                FirstInit = true;
            }


            if (await Vretrieveset("DualSIM") == null)
            {
                FirstInit = true;
            }


            //
            //===> Set variables at first start
            //
            if ( FirstInit )
            {
                // Stores the identifier chosen above. When a DeviceID already existed it was
                // copied into DeviceHardwareID, so the same value is written back.
                var prefs = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                var prefEditor = prefs.Edit();
                prefEditor.PutString("DeviceID", VariablenPublic.DeviceHardwareID);
                await Task.Delay(100);
                prefEditor.Commit();
                await Task.Delay(100);

                await Vsaveset("GeoTrigger", "0");
                await Vsaveset("DualSIM", "0");
                await Vsaveset("GeoStoreCount", "0");
                await Vsaveset("GeoStoreCountSum", "0");
                await Vsaveset("GeoStoreCountSum", "0");
                await Vsaveset("GeoLastRun", "0");
                await Vsaveset("SecretPush", "0");
                await Vsaveset("GeoStatus", "0");
                await Vsaveset("AutoRestart", "0");








                //
                //===> Set Group Beacon ID number according to UDID
                //
                string BeaconNumber = VariablenPublic.DeviceHardwareID.Substring(0, 5).Trim();
                // Takes the first five characters of the identifier, so "0A1B2C3D4E5F-..." stores
                // "0A1B2". This runs only on a first run.
                await Vsaveset("SRNummer", BeaconNumber);


                //
                //===> Alerting
                //
                await Vsaveset("DebugSwitch", "0");
                await Vsaveset("AlertActive", "0");
                await Vsaveset("AlertSendPos", "0");
                await Vsaveset("AlertSendID", "0");

                //
                //===> Geo
                //
                await Vsaveset("GeoSearchMe", "1");
                VariablenPublic.GeoSearchMe = "1";

                await Vsaveset("GeoFenceAktiv", "0");
                await Vsaveset("GeoFenceSMS", "0");
                await Vsaveset("AlertSMSText", "Jemand sucht Hilfe - Bitte kontaktieren sie den Absender.");
                await Vsaveset("GeoFenceLali1", "34.761347");
                await Vsaveset("GeoFenceLong1", "-40.973976");
                await Vsaveset("GeoFenceToast", "1");
                await Vsaveset("GeoFenceR1", "100");
                await Vsaveset("GeoFenceR2", "500");
                await Vsaveset("GeoFenceR3", "1000");
                await Vsaveset("Entfernung", "0");

                await Vsaveset("GeoMSGID", "");
                await Vsaveset("PollTimer", "30000");
                await Vsaveset("LastEntfernung", "0");
                await Vsaveset("SendAlarm", "0");
                await Vsaveset("ToastMsgID", "0");

                //
                //===> License
                //
                await Vsaveset("GeoLicenseAktiv", "1");
                await Vsaveset("SMSAllertLicAktive", "0");
                await Vsaveset("TwilioSMSLicense", "0");
                await Vsaveset("OfflineBookEnabled", "0");

                await Vsaveset("LizenzStatus", "0");
                VariablenPublic.ADMLicense = "0";
                await Vsaveset("ADMLicense", "0");



                //
                //===> Other, and default settings
                //
                await Vsaveset("TrackingOn", "0");
                await Vsaveset("SpeachOn", "0");

                

                await Vsaveset("LCS", "0");
                await Vsaveset("GFS", "0");
                await Vsaveset("SS", "0");
                await Vsaveset("SJ", "0");
                await Vsaveset("SBS", "0");
                await Vsaveset("BTF", "0");


                await Vsaveset("SMS1SIM", "0");
                await Vsaveset("SMS2SIM", "0");
                await Vsaveset("SMS3SIM", "0");
                await Vsaveset("SMS4SIM", "0");
                await Vsaveset("SMS5SIM", "0");

                //
                //===> ELic svalue => Time
                //
                await Vsaveset("ELic", "0");
                await Vsaveset("ElicKey", "0");
                await Vsaveset("ElicTick", "0");

                //
                //===> Update and Other
                //
                await Vsaveset("AutoUpdate", "1");
                await Vsaveset("Hinweis", "");


                //
                //===> Partner Setup
                //
                await Vsaveset("PARTNERDEV", "0");
                await Vsaveset("PARTNERDEVTime", "0");
                



                //
                //===> 0.4.2.22 - Rotation
                //
                await Vsaveset("Rotate", "0");




            }
            else
            {
                // DeviceID can still be null here if DualSIM exists but DeviceID does not; the
                // identifier is then left as computed above.
                var UDID = await Vretrieveset("DeviceID");

                //
                //===> When Hardware has changed
                //
                if (UDID != null)
                { 
                // If the stored ID does not contain the computed one, the stored ID replaces the
                // static value.
                if (!UDID.Contains(VariablenPublic.DeviceHardwareID))
                    {
                        VariablenPublic.DeviceHardwareID = UDID;
                    }
                }



            }

            // Runs after the first-run seeding, so on a first run it finds the licence keys
            // already present.
            await ReadLizenz();

            // Fix to old used version database without strings
            var OldDeviceHardwareID = await Vretrieveset("DeviceID");
            // A stored DeviceID shorter than five characters is overwritten with the current
            // DeviceHardwareID.
            if (OldDeviceHardwareID != null)
            {
                if (OldDeviceHardwareID.Length < 5)
                {
                    await Vsaveset("DeviceID", VariablenPublic.DeviceHardwareID);
                }

            }
            VariablenPublic.WebUpdateU = "<WEB_UPDATE_USER>";
            VariablenPublic.WebUpdateP = "<WEB_UPDATE_PASSWORD>";

            //
            //===> Geoprüfung bzw. Geo- suche unterbinden.
            //
            if (await Vretrieveset("GeoFenceAktiv") == null)
            {
                await Vsaveset("GeoFenceAktiv", "0");
            }

            // These fill-ins run on every start and restore keys missing from stores created
            // before they existed. SpeachOn, by contrast, is reset to "0" on every start.
            string PollTimer = await Vretrieveset("PollTimer");
            string LastEntfernung = await Vretrieveset("LastEntfernung");
            string SendAlarm = await Vretrieveset("SendAlarm");
            string ToastMsgID = await Vretrieveset("ToastMsgID");
            await Vsaveset("SpeachOn", "0");

            if (PollTimer == null)
            {
                await Vsaveset("PollTimer", "30000");
            }

            if (LastEntfernung == null)
            {
                await Vsaveset("LastEntfernung", "0");
            }

            if (ToastMsgID == null)
            {
                await Vsaveset("ToastMsgID", "0");
            }



            // A store missing AutoRestart gets "1" here, while a first run seeds "0" above.
            if (await Vretrieveset("AutoRestart") == null)
            {
                await Vsaveset("AutoRestart", "1");
            }



            //
            //===> Update and Other
            //
            if (await Vretrieveset("AutoUpdate") == null)
            {
                await Vsaveset("AutoUpdate", "1");
            }


            if (await Vretrieveset("Hinweis") == null)
            {
                await Vsaveset("Hinweis", "");
            }


            //
            //===> Partner Setup
            //
            if (await Vretrieveset("PARTNERDEV") == null)
            {
                await Vsaveset("PARTNERDEV", "0");
            }
            if (await Vretrieveset("PARTNERDEVTime") == null)
            {
                await Vsaveset("PARTNERDEVTime", "0");
            }

            //
            //===> Rotate Screen
            //
            if (await Vretrieveset("Rotate") == null)
            {
                await Vsaveset("Rotate", "0");
            }


            var StoredGeoSearchMe = await Vretrieveset("GeoSearchMe");
            if (StoredGeoSearchMe != null)
            {
                VariablenPublic.GeoSearchMe = StoredGeoSearchMe;
            }


            // The in-memory flag and the stored marker are both set before config.xml is written,
            // so "AppInit" appears among the keys written to the file.
            VariablenPublic.AppInit = true;
            await Vsaveset("AppInit", "Initialisiert");


            // A first run seeds these six keys as "0", so this block only fires for stores that
            // lack BTF. It then sets all six to "1".
            if (await Vretrieveset("BTF") == null)
            {
                await Vsaveset("LCS", "1");
                await Vsaveset("GFS", "1");
                await Vsaveset("SS", "1");
                await Vsaveset("SJ", "1");
                await Vsaveset("SBS", "1");
                await Vsaveset("BTF", "1");

            }

            if (FirstInit)
            {
                // If config.xml is absent, the else branch of VcheckConsistency writes it from the
                // preferences. If it exists but DualSIM was missing, it goes through the count
                // comparison instead.
                await VcheckConsistency(true);
            }


            return true;
        }




        /// <summary>
        /// Seeds four licence keys when missing, then forces GeoLicenseAktiv to "1" whatever was
        /// stored. TwilioSMSLicense and ADMLicense are not seeded here, so their statics can be
        /// null on a store that lacks them.
        /// </summary>
        public async Task<bool> ReadLizenz()
        {

            if (await Vretrieveset("LizenzStatus") == null)
            {
                await Vsaveset("LizenzStatus", "0");
            }


            if (await Vretrieveset("GeoLicenseAktiv") == null)
            {
                await Vsaveset("GeoLicenseAktiv", "0");
            }

            if (await Vretrieveset("SMSAllertLicAktive") == null)
            {
                await Vsaveset("SMSAllertLicAktive", "0");
            }

            if (await Vretrieveset("OfflineBookEnabled") == null)
            {
                await Vsaveset("OfflineBookEnabled", "0");
            }

            await Vsaveset("GeoLicenseAktiv", "1");



            VariablenPublic.LizenzStatus = await Vretrieveset("LizenzStatus");
            VariablenPublic.OfflineBookEnabled = await Vretrieveset("OfflineBookEnabled");
            VariablenPublic.GeoLicenseAktive = await Vretrieveset("GeoLicenseAktiv");
            VariablenPublic.SMSAllertLicAktive = await Vretrieveset("SMSAllertLicAktive");
            VariablenPublic.TwilioSMSLicense = await Vretrieveset("TwilioSMSLicense");
            VariablenPublic.ADMLicense = await Vretrieveset("ADMLicense");

            return true;
        }

        /// <summary>
        /// Each flag becomes false when its key is missing and true when the value contains "1". A
        /// stored value without "1", such as "0", leaves the static as it was. Texts and licences
        /// are copied only when present.
        /// </summary>
        public async Task<bool> ReadAlertParameters()
        {

            var _AlertSMSText = await Vretrieveset("AlertSMSText");
            if (_AlertSMSText != null)
            {
                VariablenPublic.AlertSMSText = _AlertSMSText;
            }

            var _AlertActive = await Vretrieveset("AlertActive");
            if (_AlertActive != null)
            {


                if (_AlertActive.Contains("1")) { VariablenPublic.AlertActive = true; }
            }
            else
            {
                VariablenPublic.AlertActive = false;
            }



            var _AlertSendPos = await Vretrieveset("AlertSendPos");
            if (_AlertSendPos != null)
            {


                if (_AlertSendPos.Contains("1")) { VariablenPublic.AlertSendPos = true; }


            }
            else
            {
                VariablenPublic.AlertSendPos = false;
            }



            var _AlertSendID = await Vretrieveset("AlertSendID");
            if (_AlertSendID != null)
            {


                if (_AlertSendID.Contains("1")) { VariablenPublic.AlertSendID = true; }


            }
            else
            {
                VariablenPublic.AlertSendID = false;
            }



            var _AlertSMS1 = await Vretrieveset("AlertSMS1");
            if (_AlertSMS1 != null)
            {
                VariablenPublic.AlertSMS1 = _AlertSMS1;
            }

            var _AlertSMS2 = await Vretrieveset("AlertSMS2");
            if (_AlertSMS2 != null)
            {
                VariablenPublic.AlertSMS2 = _AlertSMS2;
            }

            var _AlertSMS3 = await Vretrieveset("AlertSMS3");
            if (_AlertSMS3 != null)
            {
                VariablenPublic.AlertSMS3 = _AlertSMS3;
            }

            var _AlertSMS4 = await Vretrieveset("AlertSMS4");
            if (_AlertSMS4 != null)
            {
                VariablenPublic.AlertSMS4 = _AlertSMS4;
            }

            var _AlertSMS5 = await Vretrieveset("AlertSMS5");
            if (_AlertSMS5 != null)
            {
                VariablenPublic.AlertSMS5 = _AlertSMS5;
            }

            var _TwilioSMSLicense = await Vretrieveset("TwilioSMSLicense");
            if (_TwilioSMSLicense != null)
            {
                VariablenPublic.TwilioSMSLicense = _TwilioSMSLicense.ToString();
            }

            var _SMSAllertLicAktive = await Vretrieveset("SMSAllertLicAktive");
            if (_SMSAllertLicAktive != null)
            {
                VariablenPublic.SMSAllertLicAktive = _SMSAllertLicAktive.ToString();
            }



            return true;
        }



        /// <summary>
        /// GeoSearchMe, GeoLalitude, GeoLongitude and the two counts must exist or ToString on null
        /// throws; a missing time reads as DateTime.MinValue.
        /// </summary>
        public async Task<bool> ReadGeoSettings()
        {

            VariablenPublic.GeoSearchMe = (await Vretrieveset("GeoSearchMe")).ToString();
            VariablenPublic.GeoLalitude = (await Vretrieveset("GeoLalitude")).ToString();
            VariablenPublic.GeoLongitude = (await Vretrieveset("GeoLongitude")).ToString();
            VariablenPublic.GeoLastRun = Convert.ToDateTime(await Vretrieveset("GeoLastRun"));
            VariablenPublic.GeoLastStore = Convert.ToDateTime(await Vretrieveset("GeoLastStore"));

            VariablenPublic.GeoStoreCount = Convert.ToInt32((await Vretrieveset("GeoStoreCount")).ToString());
            VariablenPublic.GeoStoreCountSum = Convert.ToInt32((await Vretrieveset("GeoStoreCountSum")).ToString());

            await Task.Delay(1);


            return true;
        }

        /// <summary>
        /// Speaks the message first when MainActivity.SpeachOn is set, then shows a cancelable
        /// dialog titled "Hinweis !". Show returns immediately without waiting for the user, and
        /// the call must come from the UI thread.
        /// </summary>
        public void DialogMessage(Context context, String message)
        {

            if (MainActivity.SpeachOn)
            {
                TextToSpeechImplementation _tts = new TextToSpeechImplementation();
                _tts.Speak(context, message);

            }

            new AndroidX.AppCompat.App.AlertDialog.Builder(context)
                .SetCancelable(true)
                .SetPositiveButton("OK", Press_OK)
                .SetMessage(message)
                .SetTitle("Hinweis !")
                .Show();
        }
        /// <summary>
        /// Empty handler; an AlertDialog button dismisses the dialog on its own, so nothing more is
        /// needed.
        /// </summary>
        private void Press_OK(object sender, DialogClickEventArgs e)
        {
        }

    }









}
