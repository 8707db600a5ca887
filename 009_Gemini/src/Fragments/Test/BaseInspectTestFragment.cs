/*
 * Watches a set of folders under the Bluetooth folder for new files, pairs each JPG with the GIF
 * of the same name, and reports the pair to the subclass through EfiResultReceived. Folder
 * watching and the messenger registration both feed HandleOBEXFileRecievedMessage, and both are
 * active only between OnResume and OnPause. A pair is reported only when both files exist, are
 * non-empty and were created within 5 seconds of each other. The standard and the pass/fail
 * character come from fixed bytes in the JPG header.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.IO;
using LANLADOR.Foundation.Common;
using Android.OS;
using Gemini.Models;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Shared.Messages;
using Constants = Gemini.Models.Constants;
using System.Collections.Generic;


namespace Gemini.Fragments.Test
{
    public abstract class BaseInspectTestFragment : BaseFragment
    {
        /// <summary>
        /// One observer per entry in the directory list, built once in the constructor and then
        /// started and stopped with the fragment lifecycle.
        /// </summary>
        private readonly List<PathFileObserver> _pathFileObservers;

        private IMessenger _messenger;
        protected abstract void EfiResultReceived(string mainImageFile, string overlayImageFile, Constants.EfiStandard rule, char passOrFail);

        protected BaseInspectTestFragment()
        {
            _messenger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>();
            Logger.GetLogger().Log("BaseInspectTestFragment will monitor these locations for image file transfers:");

            // Each path here gets its own observer, including entries that resolve to the same
            // folder.
            string[] directories = new string[] { 
                GeminiApplication.BLUETOOTH_FOLDER,
                Path.Combine(GeminiApplication.BLUETOOTH_FOLDER,Android.OS.Environment.DirectoryDownloads),
                Path.Combine(GeminiApplication.BLUETOOTH_FOLDER,"Bluetooth"),
                Path.Combine(GeminiApplication.BLUETOOTH_FOLDER,"bluetooth"),
                Path.Combine(GeminiApplication.BLUETOOTH_FOLDER,"downloads/bluetooth"),
                Path.Combine(GeminiApplication.BLUETOOTH_FOLDER,"bluetooth"),
            };
            
            _pathFileObservers = new List<PathFileObserver>();
            foreach(string dir in directories)
            {
                Logger.GetLogger().Log(dir);
                _pathFileObservers.Add(new PathFileObserver(dir, OnFileCreatedEvent));
            }      
        }    

        public override void OnResume()
        {
            base.OnResume();
            // Paired with OnPause so files and messages are handled only while the fragment is
            // resumed.
            _pathFileObservers.ForEach(observer => { observer.StartWatching(); });
            _messenger.Register<OBEXFileRecievedMessage>(this, HandleOBEXFileRecievedMessage);
        }

        public override void OnPause()
        {
            base.OnPause();
            _pathFileObservers.ForEach(observer => { observer.StopWatching(); });
            _messenger.Unregister<OBEXFileRecievedMessage>(this, HandleOBEXFileRecievedMessage);
        }

        /// <summary>
        /// Turns the observer's folder and name into the same message the messenger delivers, so
        /// both sources share one handler.
        /// </summary>
        protected void OnFileCreatedEvent(string path, string filename)
        {
            HandleOBEXFileRecievedMessage(new OBEXFileRecievedMessage(Path.Combine(path, filename)));
        }

        /// <summary>
        /// Reads the first 20 bytes of the file it is given, maps byte 13 to a standard, and takes
        /// byte 15 as the pass/fail character.
        /// </summary>
        static Tuple<Constants.EfiStandard, char> DetermineRuleAndPass(string jpgFile)
        {
            // read the first bytes of the jpg file to determine whether the task was a Pass or Fail

            string gifFile = jpgFile;

            byte[] firstbytes = new byte[20];
            using (FileStream fstream = File.OpenRead(gifFile))
            {
                fstream.Read(firstbytes, 0, 20);
            }

            Constants.EfiStandard standard = Constants.EfiStandard.ForJasperId(Convert.ToChar(firstbytes[13]));
            // When byte 13 maps to no standard, byte 15 is ignored and 'N' is returned.
            char passfail = standard == Constants.EfiStandard.NONE ? 'N' : (char)firstbytes[15];

            return Tuple.Create(standard, passfail);
        }        

        protected bool ShouldProcessFileAsJasperInspectOutput(string filename)
        {
            // The extension test is case-sensitive, so ".jpg" or ".gif" files are rejected here,
            // as is the empty string the handler passes for other file types.
            if (!(filename.EndsWith(".JPG") || filename.EndsWith(".GIF"))) return false;
            FileInfo fi = new FileInfo(filename);
            return (filename.EndsWith(".JPG") || filename.EndsWith(".GIF")) && fi.Exists && !(fi.Attributes.HasFlag(FileAttributes.Directory)) && fi.Length > 0;
        }

        /// <summary>
        /// Runs for whichever file of a pair arrives; if its partner does not exist yet the check
        /// below fails, so the pair is handled on the later arrival.
        /// </summary>
        void HandleOBEXFileRecievedMessage(OBEXFileRecievedMessage message)
        {
            string Filepath = message.Filepath;

            string JPGFile = String.Empty;
            string GIFFile = String.Empty;

            // For example, "/bt/IMG7.JPG" gives the partner "/bt/IMG7.GIF"; any other extension
            // leaves both names empty.
            if (Filepath.Contains(".JPG"))
            {
                JPGFile = Filepath;
                GIFFile = Filepath.Replace(".JPG", ".GIF");
            }
            else if (Filepath.Contains(".GIF"))
            {
                JPGFile = Filepath.Replace(".GIF", ".JPG");
                GIFFile = Filepath;
            }

            if (ShouldProcessFileAsJasperInspectOutput(JPGFile) && ShouldProcessFileAsJasperInspectOutput(GIFFile))
            {
                Logger.GetLogger().Log(String.Format("Received inspect file {0}.  Attributes={1} Create Time={2}",Filepath,File.GetAttributes(JPGFile),File.GetCreationTime(JPGFile)));

                DateTime createTime_GIF = File.GetCreationTime(GIFFile);
                DateTime createTime_JPG = File.GetCreationTime(JPGFile);

                // match matched files created within say 5 seconds of each other to further identify matched files produced by Jasper
                double timeDiffInSeconds = Math.Abs((createTime_GIF - createTime_JPG).TotalSeconds);

                // For example, creation times 3.2 s apart are treated as one inspection, while 6 s
                // apart only logs a warning.
                if (timeDiffInSeconds <= 5)
                {
                    // Get the standard and pass/fail
                    var pair = DetermineRuleAndPass(JPGFile);
                    EfiResultReceived(JPGFile, GIFFile, pair.Item1, pair.Item2);
                }
                else
                {
                    Logger.GetLogger().Log(String.Format("Warning!!! BaseInspectTestFragment got 2 files that appear not to match: {0} {1} with time Difference (s): {2}", GIFFile, JPGFile, timeDiffInSeconds));
                }
            }
        }
    }
}
