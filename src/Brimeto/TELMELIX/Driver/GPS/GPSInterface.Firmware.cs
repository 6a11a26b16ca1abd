/*
 * Checks whether the active GPS receiver's firmware meets a required version and lists the
 * receiver and its external radio as versioned component items. Both firmware checks read the
 * receiver model, pass at once for a fake GPS, and otherwise use TryGetFirmwareVersion, which
 * parses the receiver info's firmware string. Component listing starts at GetComponentItems, which
 * adds the receiver item and then the radio items, and only while a receiver is connected. A
 * separate method turns the supported RTK mode code into one of three display strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;


namespace Brimeto.TELMELIX.Driver.GPS
{
   public partial class GPSInterface : IComponentObject, IPositionInterface
    {

        #region Firmware and WiFi tools

        /// <summary>
        /// Returns true if the current GPS receiver firmware is better than (or the same
        /// as) the required version.
        /// If the firmware version cannot be determined, then false is returned.
        /// </summary>
        public bool IsCurrentFirmwareGoodForWiFi(out System.Version currentVersion, out System.Version requiredVersion)
        {
            // The required version's text is empty (no version can be made of it): 0.0, which any firmware meets.
            requiredVersion = new System.Version();
            GpsAPIWrapper.BrimetoModel model = (GpsAPIWrapper.BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(ReceiverManager.GetActiveReceiver());
            // A fake GPS reports the required version as its current version and always passes.
            if (IsFakeGPS)
            {
                currentVersion = requiredVersion;
                return true;
            }
            if (!TryGetFirmwareVersion(ReceiverManager.GetActiveReceiver(), model, out currentVersion))
                return false;
            // A major version below 1 passes whatever is required. A parsed 0.0 never reaches this
            // line, because TryGetFirmwareVersion rejects it, so only major 0 with a nonzero minor
            // does.
            if (currentVersion.Major < 1)
            {
                return true;
            }
            // Version compares the major number first and then the minor number, so 4.10 meets 4.2
            // because minor 10 is greater than 2.
            if (currentVersion < requiredVersion)
                return false;

            return true;
        }

        /// <summary>
        /// Applies the same rules as IsCurrentFirmwareNewerThan, with no check of its own.
        /// </summary>
        public bool IsCurrentFirmwareGoodForAntenna(System.Version requiredVersion)
        {
            return IsCurrentFirmwareNewerThan(requiredVersion);
        }

        /// <summary>
        /// Returns true when the current firmware is equal to or newer than requiredVersion. It
        /// follows the same rules as the WiFi check but does not return the versions.
        /// </summary>
        public bool IsCurrentFirmwareNewerThan(System.Version requiredVersion)
        {
            GpsAPIWrapper.BrimetoModel model = (GpsAPIWrapper.BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(ReceiverManager.GetActiveReceiver());
            if (IsFakeGPS)
            {
                return true;
            }
            System.Version currentVersion;
            if (!TryGetFirmwareVersion(ReceiverManager.GetActiveReceiver(), model, out currentVersion))
                return false;
            if (currentVersion.Major < 1)
            {
                return true;
            }
            if (currentVersion < requiredVersion)
                return false;
            return true;
        }

        /// <summary>
        /// Works on the given receiver handle. Every failure path returns false and sets version to
        /// null.
        /// </summary>
        private bool TryGetFirmwareVersion(IntPtr pointer, GpsAPIWrapper.BrimetoModel model, out System.Version version)
        {
            if (model == GpsAPIWrapper.BrimetoModel.rtkBrimetoUnknownModel)
            {
                version = null;
                return false;
            }

            GpsAPIWrapper.RTK_RECEIVERINFO receiverInfo = default(GpsAPIWrapper.RTK_RECEIVERINFO);
            if (!GpsAPIWrapper.rtkGetReceiverInfo(pointer, ref receiverInfo))
            {
                version = null;
                return false;
            }
            string firmWareString = receiverInfo.strFirmwareVersion;
            // The major number comes from the first three characters and the minor from the last
            // two, so "00123" gives 1.23. int.Parse throws on non-digit characters, and Substring
            // throws on a string shorter than three characters.
            int major = int.Parse(firmWareString.Substring(0, 3));
            int minor = int.Parse(firmWareString.Substring(firmWareString.Length - 2, 2));
            // A parsed 0.0 counts as no usable version.
            if (major == 0 && minor == 0)
            {
                version = null;
                return false;
            }
            version = new System.Version(major, minor);
            return true;
        }

        #endregion



        #region IComponentObject Members

        /// <summary>
        /// Fills the caller's list; nothing is cleared, so items are appended to whatever it
        /// already holds.
        /// </summary>
        public void GetComponentItems(System.Collections.Generic.List<Brimeto.TELMELIX.Framework.Utilities.ComponentItem> components)
        {
            this.AddReceiverComponents(components);
        }

        /// <summary>
        /// Adds the receiver component items.
        /// </summary>
        /// <param name="items">The items.</param>
        private void AddReceiverComponents(List<ComponentItem> items)
        {
            // With no receiver connected, nothing is added, and that includes the radio items,
            // since they are only added from this method.
            if (!IsReceiverConnected())
                return;

            GpsAPIWrapper.BrimetoModel model;
            System.Version version = null;

            if (IsFakeGPS)
            {
                // Tennisball maps to SPS585, Rocky to SPS985, and any other fake to SPS851. The
                // firmware version is the model's own version, so it always matches the model
                // version.
                model = TheReceivers.IsFakeTennisball ? GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS585 : (TheReceivers.IsFakeRocky ? GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS985 : GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS851);
                version = BrimetoModelInfo.GetModelVersion(model);
            }
            else
            {
                IntPtr activeReceiver = ReceiverManager.GetActiveReceiver();
                if (activeReceiver == IntPtr.Zero)
                    return;
                GpsAPIWrapper.rtkGetReceiverModel(activeReceiver);
                // Receivers using NMEA get no component item.
                if (GpsAPIWrapper.rtkIsUsingNMEA(activeReceiver))
                    return;
                model = (GpsAPIWrapper.BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(activeReceiver);
                // If the version cannot be read, version stays null and the item is still created
                // with a null firmware version.
                TryGetFirmwareVersion(activeReceiver, model, out version);
            }

            string modelName = BrimetoModelInfo.GetModelName(model);
            System.Version modelVersion = BrimetoModelInfo.GetModelVersion(model);
            // The item pairs the firmware version read from the receiver with the version
            // BrimetoModelInfo gives for the model.
            ComponentItem receiverItem = VersionedComponentItem.Create(NLSmartString.FromFixedText(modelName), SCS900Strings.Value_ReceiversFirmware, version, modelVersion, true);

            // The status is attached to the item before the item is added to the list.
            this.AddReceiverStatus(receiverItem);
            items.Add(receiverItem);
            // Radio items always follow the receiver item and are never added unless the receiver
            // item was added first.
            this.AddRadioComponents(items);
        }

        /// <summary>
        /// Adds the radio component items.
        /// </summary>
        /// <param name="items">The items.</param>
        private void AddRadioComponents(List<ComponentItem> items)
        {
            if (!IsReceiverConnected())
                return;

            IntPtr activeRadio = ReceiverManager.GetActiveRadio();
            if (activeRadio == IntPtr.Zero)
                return;

            GpsAPIWrapper.RTK_RADIOINFO radioInfo;
            GpsAPIWrapper.rtkGetRadioInfo(activeRadio, out radioInfo);
            // Radios built into the receiver or the controller are not listed.
            if (radioInfo.bIsInternalToReceiver != 0 || radioInfo.bIsInternalToController != 0)
                return;

            if (radioInfo.bIsSupportedBrimetoRadio != 0)
            {
                StringBuilder radioVersion = new StringBuilder();
                // If the radio version cannot be read, no radio item is added.
                if (!GpsAPIWrapper.rtkGetBrimetoRadioVersion(activeRadio, radioVersion))
                    return;

                RadioTypeHelper.RadioType radioType = RadioTypeHelper.ParseRadioType(radioInfo.strRadioId);
                NLSmartString displayName = RadioTypeHelper.GetRadioDisplayName(radioType);
                string version = radioVersion.ToString();
                string radioCode = RadioTypeHelper.GetRadioCode(radioType);
                // The radio type is parsed from the radio id and supplies both the display name
                // and the radio code.
                items.Add(VersionedComponentItem.Create(displayName, SCS900Strings.Value_RadiosFirmware, version, radioCode));
                return;
            }

            // This branch is reached only when the radio is not a supported radio. A radio of this
            // kind is listed by its id with an empty version and code, and a radio of neither kind
            // adds nothing.
            if (radioInfo.bIsPacCrestRadio != 0)
            {
                string radioId = radioInfo.strRadioId;
                items.Add(VersionedComponentItem.Create(NLSmartString.FromFixedText(radioId), SCS900Strings.Value_RadiosFirmware, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// Mode codes are grouped into not-applicable, float and extended-range strings, and any
        /// code not listed gives NLSmartString.Empty.
        /// </summary>
        public NLSmartString GetReceiverAccuracyModeString()
        {
            int receiverMode = GetSupportedRtkMode();
            switch (receiverMode)
            {

                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 64:
                case 65:
                case 66:
                case 67:
                case 68:
                case 255:
                    return NLSmartString.FromFixedText(SCS900Strings.Value_NotApplicable);
                case 129:
                case 130:
                case 131:
                case 132:
                case 135:
                    return NLSmartString.FromFixedText(SCS900Strings.Value_Float);
                case 133:
                case 134:
                case 197:
                case 198:
                    return NLSmartString.FromFixedText(SCS900Strings.Value_ExtendedRange);
                default:
                    return NLSmartString.Empty;
            }          
        }

        #endregion




    }
}
