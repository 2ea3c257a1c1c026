/*
 * Acts as the view model behind the firmware update window. It loads firmware images embedded as
 * .bin resources into a dictionary keyed by gadget identity. It toggles the gadget connection
 * through GadgetManager and checks whether the connected gadget can be updated, offering only its
 * newest image. It then runs the update sequence: meta info is written where needed, the interface
 * image and an optional monitor image are flashed, and the gadget is reconnected after pauses,
 * with a CRC write and reset for bootloader 3.0 or later. While ExecuteUpdate runs,
 * IsUpdateNotInProgress is false; IsUpdatePossible and the window's closing handler both read that
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.IO;
using com.galnoria.jaltelix.Utils;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.Core.ViewModel;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;
using com.galnoria.jaltelix.UserControls.Progress;
using System.Threading.Tasks;
using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.ProductionLib.MetaInfo;
using System.Threading;

namespace com.galnoria.jaltelix.FirmwareUpdate
{
    ///<summary>
    /// ViewModel of the Firmware Update window
    ///</summary>
    public class FirmwareUpdateMainWindowViewModel : ViewModelBase
   {
      #region Public Properties
      /// <summary>
      /// Gadget connection configuration
      /// </summary>
      public GadgetConnectionConfiguration GadgetConnectionConfig { get; set; } = new GadgetConnectionConfiguration() { ToolID = 1 };

      /// <summary>
      /// iqInterface bootloader version
      /// </summary>
      public string BinBootloaderVersionString { get; private set; } = "Not connected";

      /// <summary>
      /// iqInterface firmware version
      /// </summary>
      public string BinFirmwareVersionString { get; private set; } = "Not connected";
      #endregion

      #region Private members
      ///<summary>
      ///View of the available firmware versions
      ///</summary>
      private CollectionView _firmwareFileEntries;

      /// <summary>
      /// Firmware update progress
      /// </summary>
      private int _progressValue = 0;

      /// <summary>
      /// Task progress to display in task bar
      /// </summary>
      private double _progressValueTaskBar = 0;

      ///<summary>
      ///Flag indicating that an update is already in progress
      ///</summary>
      private bool _isUpdateNotInProgress = true;

      /// <summary>
      /// Binary dictionary
      /// </summary>
      private Dictionary<Iq2GadgetIdentity, List<FirmwareFile>> _firmwareDataDictionary = new Dictionary<Iq2GadgetIdentity, List<FirmwareFile>>();

      /// <summary>
      /// Selected Firmware File
      /// </summary>
      private string _selectedFirmwareFileString = string.Empty;
      #endregion

      #region Construction
      ///<summary>
      ///Constructor
      ///</summary>
      public FirmwareUpdateMainWindowViewModel(Window window) : base(window)
      {
         // The dictionary must be filled before CheckUpdateCompability, GetFirmwareFileList or
         // ExecuteUpdate index into it.
         parseBinaryFiles();
      }

      /// <summary>
      /// Connect to or disconnect from the gadget
      /// </summary>
      public void ConnectToGadget()
      {
         // A connected gadget is disconnected and a disconnected one is connected, so one button
         // serves both actions.
         if (!GadgetManager.IsGadgetConnected)
         {
            // Try to connect to the gadget
            Action action = () => { GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, GadgetConnectionConfig); };
            // The connection is opened in IOLMaster mode using the current GadgetConnectionConfig.
            PropertyHelper.UIAction(_attachedWindow, "Cannot connect to iqMaster", action);
         }
         else
         {
            // Disconnect device
            PropertyHelper.UIAction(_attachedWindow, "Cannot disconnect from iqMaster", () => { GadgetManager.Disconnect(); });
         }
      }
      /// <summary>
      /// Gadget Manager - Disconnected event
      /// </summary>
      protected override void GadgetManager_Disconnected()
      {
         // After a disconnect the offered versions and the selection are cleared, so a stale
         // version is not shown. An ExecuteUpdate with the empty selection would fail with "not
         // found".
         _firmwareFileEntries = new CollectionView(new List<string>());
         this._selectedFirmwareFileString = string.Empty;
         base.GadgetManager_Disconnected();
      }

      /// <summary>
      /// Execute the firmware update with the selected firmware version
      /// </summary>
      public void ExecuteUpdate(IOperationProgress progress)
      {
         // The version used is the one bound to SelectedFirmwareFileString.
         ExecuteUpdate(progress, this._selectedFirmwareFileString);
      }

      public void ExecuteUpdate(IOperationProgress progress, string selectedFirmwareFile)
      {
         try
         {
            // do firmware update
            this.IsUpdateNotInProgress = false;
            FirmwareFile firmwareFile = null;


            // Indexing throws KeyNotFoundException when there is no image for this gadget, a case
            // CheckUpdateCompability reports in advance. The first file whose ApplicationVersion
            // text equals the selected string is used.
            foreach (FirmwareFile actFirmwareFile in _firmwareDataDictionary[GadgetManager.ActiveGadget.Identity.Gadget])
            {
               // Now we have unique firmware version
               if (actFirmwareFile.ApplicationVersion.ToString().Equals(selectedFirmwareFile))
               {
                  firmwareFile = actFirmwareFile;
                  break;
               }
            }
            if (firmwareFile == null)
            {
               throw new Exception("firmware " + selectedFirmwareFile + " has not been found");
            }

            bool forceBootloaderUpdate = false;
            // Any difference in bootloader version, older or newer, forces a bootloader update
            // together with the application.
            if (!(GadgetManager.ActiveGadget.Identity.BootloaderVersion.IsEqual(firmwareFile.BootloaderVersion)))
            {
               forceBootloaderUpdate = true;
            }
            

            // conditions for iqInterfaces
            if (GadgetManager.ActiveGadget.Identity.Gadget == Iq2GadgetIdentity.iqInterfaceR0)
            {
               if ((!(GadgetManager.ActiveGadget.Identity.ProductInfo.HardwareVersion.IsEqualOrGreater(3,0,0,0))) ||
                   (!(GadgetManager.ActiveGadget.Identity.ProductInfo.FirmwareVersion.IsEqualOrGreater(1, 1, 3, 1))))
               {
                  throw new Exception("Firmware update in not supported for: \n hw revision: "+ GadgetManager.ActiveGadget.Identity.ProductInfo.HardwareVersion.ToString()
                     +",  sw version: "+ GadgetManager.ActiveGadget.Identity.ProductInfo.FirmwareVersion.ToString()+". \n Required : hw revision 3.0 and sw version >= 1.1.3.1.");
               }
            }

            if ((GadgetManager.ActiveGadget.Identity.Gadget== Iq2GadgetIdentity.iqLinkR1) || 
                (GadgetManager.ActiveGadget.Identity.ProductInfo.FirmwareVersion.IsEqualOrGreater(2, 1, 0, 0)))
            {
               IQProductInfo productInfo = GadgetManager.ActiveGadget.Identity.ProductInfo;
               MetaInfoProvider metaInfoProvider = new MetaInfoProvider(GadgetManager.ActiveGadget);
               metaInfoProvider.WriteMetaInfo(IQCommChannel.IQInterface, GadgetManager.ActiveGadget.Identity.ID, GadgetManager.ActiveGadget.Identity.Gadget,productInfo, GadgetManager.ActiveGadget.Identity.BootloaderVersion);
               //reconnect after meta info modification
               GadgetManager.Disconnect();
               Thread.Sleep(1000);
               GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, GadgetConnectionConfig);

            }



            // The interface image is flashed first, with the forced flag and the bootloader
            // version read from the current identity.
            GadgetManager.ActiveGadget.Bootloader.updateFirmware(IQCommChannel.IQInterface, firmwareFile, forceBootloaderUpdate, progress, GadgetManager.ActiveGadget.Identity.BootloaderVersion);
            if (firmwareFile.MonitorFirmwareFile != null)
            {
               // The monitor image, when present, is always flashed without forcing a bootloader
               // update.
               forceBootloaderUpdate = false;
               GadgetManager.ActiveGadget.Bootloader.updateFirmware(IQCommChannel.IQMonitor, firmwareFile.MonitorFirmwareFile, forceBootloaderUpdate, progress, GadgetManager.ActiveGadget.Identity.BootloaderVersion);

            }


            GadgetManager.Disconnect();
            // After flashing there is a 4 s pause before reconnecting, and the identity is read
            // again from the new connection.
            Thread.Sleep(4000);
            GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, GadgetConnectionConfig);



            if ((GadgetManager.ActiveGadget.OperatingMode == IQGadgetOperatingMode.IOLMaster) && (GadgetManager.ActiveGadget.Identity.BootloaderVersion.IsEqualOrGreater(3, 0, 0, 0)))
            {
               GadgetManager.ActiveGadget.Bootloader.WriteApplCrc(IQCommChannel.IQInterface, firmwareFile);
               GadgetManager.ActiveGadget.Bootloader.resetIQI(IQCommChannel.IQInterface);


               GadgetManager.Disconnect();
               Thread.Sleep(4000);
               GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, GadgetConnectionConfig);

               if (GadgetManager.ActiveGadget.OperatingMode == IQGadgetOperatingMode.IOLMaster)
               {
                  throw new Exception("Firmware update was not successfull. Please repeate.");

               }

            }
         }
         finally
         {
            // The flag is restored even when an exception escapes, which re-enables updating and
            // closing the window.
            IsUpdateNotInProgress = true;
         }
      }



      /// <summary>
      /// Check if the chip is connected and configurations are valid
      /// </summary>
      /// <returns>True if the firmware update is possible</returns>
      public bool CheckUpdateCompability(out string errorMessage)
      {
         // The checks run in order and only the first failing one sets the message. An empty
         // message means the update is possible.
         errorMessage = string.Empty;

         // check the parameters
         if (!GadgetManager.IsGadgetConnected)
         {
            errorMessage = NotConnectedString;
         }
         else if (SerialNumberString.IsNullOrEmpty())
         {
            errorMessage = "Serial number is empty";
         }
         else
         {
            UInt64 serialNumber;
            // The serial number must parse as an unsigned 64-bit integer and be nonzero; "0" is
            // reported the same way as an empty serial.
            if (!UInt64.TryParse(SerialNumberString, out serialNumber))
            {
               errorMessage = "Serial " + SerialNumberString + " is not a valid integer number";
            }
            else if (serialNumber == 0)
            {
               errorMessage = "Serial number is empty";
            }
            else if (!_firmwareDataDictionary.ContainsKey(GadgetManager.ActiveGadget.Identity.Gadget))
            {
               errorMessage = "No firmware image for " + GadgetManager.ActiveGadget.Identity.Gadget;
            }
         }


         if (errorMessage.IsNullOrEmpty())
         {
            //sort firmware files
            List<FirmwareFile> firmwareList = this.GetFirmwareFileList(GadgetManager.ActiveGadget.Identity.Gadget);
            firmwareList.Sort(delegate (FirmwareFile x, FirmwareFile y) { return x.ApplicationVersion.IsEqualOrGreater(y.ApplicationVersion) ? -1 : 1; });

            List<string> firmwareFileStringList = new List<string>();
            // Only the newest version is offered; older images in the list are never shown.
            firmwareFileStringList.Add(firmwareList[0].ApplicationVersion.ToString());

            // The collection is replaced and announced on the UI thread, because the binding that
            // reads it lives there.
            Application.Current.Dispatcher.Invoke(() =>
            {
               // Notify the data change
               _firmwareFileEntries = new CollectionView(firmwareFileStringList);
               NotifyPropertyChanged("FirmwareFileEntries");
            });
         }
         return errorMessage.IsNullOrEmpty();
      }

      public List<FirmwareFile> GetFirmwareFileList(Iq2GadgetIdentity identity)
      {
         // Throws KeyNotFoundException for an identity with no embedded image.
         return _firmwareDataDictionary[identity];
      }

      #endregion


      #region Public Properties Impl

      /// <summary>
      /// Gets the string for the connected device
      /// </summary>
      public string ConnectedTextString
      {
         get
         {
            if (!GadgetManager.IsGadgetConnected)
            {
               return NotConnectedString;
            }
            else
            {
               // This produces text such as "ID:<device>; SN:<serial>; FW:<version>;" from the
               // base class strings.
               return "ID:" + ConnectedDeviceString + "; SN:" + SerialNumberString + "; FW:" + FirmwareVersionString + ";";
            }
         }
      }



      /// <summary>
      /// Gets the string to the device version test
      /// </summary>
      public string BinVersionTextString
      {
         get
         {
            if (!GadgetManager.IsGadgetConnected)
            {
               return NotConnectedString;
            }

            return "available version:";
         }
      }

      /// <summary>
      /// Check if the update can be done per the user selection
      /// </summary>
      public bool IsUpdatePossible
      {
         get
         {
            string errorMessage;
            // Reading this property calls CheckUpdateCompability, which rebuilds
            // FirmwareFileEntries whenever the check succeeds.
            if (this.IsUpdateNotInProgress && this.CheckUpdateCompability(out errorMessage))
            {
               return true;
            }
            return false;
         }

      }

      /// <summary>
      /// Flag indicating that the update can be launched
      /// </summary>
      public bool IsUpdateNotInProgress
      {
         get
         {
            return _isUpdateNotInProgress;
         }
         private set
         {
            if (value != _isUpdateNotInProgress)
            {
               _isUpdateNotInProgress = value;

               // Both notifications are raised because IsUpdatePossible is derived from this flag.
               NotifyPropertyChanged("IsUpdateNotInProgress");
               NotifyPropertyChanged("IsUpdatePossible");
            }
         }
      }

      /// <summary>
      /// View of the available firmware versions
      /// </summary>
      public CollectionView FirmwareFileEntries
      {
         get { return _firmwareFileEntries; }
      }

      /// <summary>
      /// Selected firmware version
      /// </summary>
      public string SelectedFirmwareFileString
      {
         get { return _selectedFirmwareFileString; }
         set
         {
            if (value != _selectedFirmwareFileString)
            {
               _selectedFirmwareFileString = value;

               NotifyPropertyChanged("SelectedFirmwareFileString");               
            }
         }
      }

      /// <summary>
      /// Firmware update progress
      /// </summary>
      public int ProgressValue
      {
         get { return _progressValue; }
         set
         {
            if (value != _progressValue)
            {
               _progressValue = value;

               NotifyPropertyChanged("ProgressValue");
            }
         }
      }

      /// <summary>
      /// Task progress presentation in taask bar
      /// </summary>
      public double ProgressValueTaskBar
      {
         get { return _progressValueTaskBar; }
         set
         {
            if (value != _progressValueTaskBar)
            {
               _progressValueTaskBar = value;

               NotifyPropertyChanged("ProgressValueTaskBar");
            }
         }
      }
      #endregion

      #region Private Members
      /// <summary>
      /// parse all binary files
      /// </summary>
      public void parseBinaryFiles()
      {
         // Clearing first means a second call rebuilds the dictionary instead of adding duplicate
         // entries.
         _firmwareDataDictionary.Clear();
         System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
         foreach (String actResource in assembly.GetManifestResourceNames())
         {
            ActiveLogger.Trace(ModuleName.Common, "resource found: " + actResource);
            // Only resources ending in .bin count, matched in any letter case. Other resources,
            // such as the embedded .dll files, are only traced.
            if (Path.GetExtension(actResource).ToLower().Equals(".bin"))
            {
               ActiveLogger.Debug(ModuleName.Common, "read binary: " + actResource);

               Stream firmwareStream = assembly.GetManifestResourceStream(actResource);
               MemoryStream destStream = new MemoryStream();
               firmwareStream.CopyTo(destStream);

               // FirmwareFile parses the raw bytes and supplies the Identity used as the key, so
               // several versions for the same gadget share one list.
               FirmwareFile firmwareFile = new FirmwareFile(destStream.ToArray());
               if (!_firmwareDataDictionary.ContainsKey(firmwareFile.Identity))
               {
                  _firmwareDataDictionary[firmwareFile.Identity]= new List<FirmwareFile>();
               }
               _firmwareDataDictionary[firmwareFile.Identity].Add(firmwareFile);
            }
         }

      }
      #endregion


   }
}
