// Stand-in for Intel.Manageability.HardwareAssets (Intel AMT High Level API): the inventory of the simulated device.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Intel.Manageability.HardwareAssets
{
    public class ComputerSystem
    {
        public string Manufacturer { get; internal set; }
        public string Product { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string Version { get; internal set; }
        public Guid UUID { get; internal set; }
    }

    public class Processor
    {
        public string Version { get; internal set; }
        public uint CurrentClockSpeed { get; internal set; }
        public string Role { get; internal set; }
        public uint MaxClockSpeed { get; internal set; }
    }

    public class MemoryModule
    {
        public ulong Capacity { get; internal set; }
        public string FormFactor { get; internal set; }
        public uint Speed { get; internal set; }
        public string Type { get; internal set; }
        public string BankLabel { get; internal set; }
        public string AssetTag { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string PartNumber { get; internal set; }
        public string SerialNumber { get; internal set; }
    }

    public class BIOSInfo
    {
        public string Vendor { get; internal set; }
        public string Version { get; internal set; }
        public string ReleaseDate { get; internal set; }
    }

    public class MediaDevice
    {
        public string ModelNumber { get; internal set; }
        public string SerialNumber { get; internal set; }
        public ulong MaxMediaSize { get; internal set; }
    }

    public class AmtInformation
    {
        public bool InformationValid { get; internal set; }
        public bool AmtSupported { get; internal set; }
        public bool AmtEnabled { get; internal set; }
        public bool IDEREnabled { get; internal set; }
        public bool SOLEnabled { get; internal set; }
        public bool NetworkEnabled { get; internal set; }
        public bool KVM_available { get; internal set; }
        public bool BIOS_Reflash_available { get; internal set; }
    }

    public class VproVerificationTable
    {
        public class CpuCapabilities
        {
            public bool VMX_enabled, SMX_enabled, LT_TXT_available, VTx_available, VTx_enabled;
            public int NumReserved;
        }

        public class ChipsetCapabilities
        {
            public int PCI_Device_Function_Number, PCI_Device_Device_Number, PCI_Device_ID_Number;
            public bool VTd_available, VTd_enabled, TXT_available, TXT_enabled;
        }

        public class IchCapabilities
        {
            public int PCI_Device_Function_Number, PCI_Device_Device_Number, PCI_Device_ID_Number, PCI_Device_Bus_Number;
        }

        public class FirmwareVersion
        {
            public int MajorVersion, MinorVersion, Build, Hotfix;
        }

        public class MeCapabilities
        {
            public bool MeEnabled, QST_FW_supported, ASF_FW_supported, AMT_FW_supported, Standard_Manageability_supported,
                Small_Buisness_supported, Manageability_Upgrade_supported, AT_supported, KVM_supported, Local_Wakeup_Timer_supported;
            public FirmwareVersion FWVersion;
        }

        public class TpmCapabilities
        {
            public bool TPM_on_board, TPM_enabled;
            public int TCG_Spec_Major_Version, TCG_Spec_Minor_Version;
        }

        public class NetDevCapabilities
        {
            public int PCI_Device_Function_Number, PCI_Device_Device_Number, PCI_Device_Bus_Number, PCI_Device_ID_Number;
            public bool WiredNIC, WirelessNIC1, WirelessNIC2;
        }

        public class BiosCapabilities
        {
            public enum VA_VersionEnum
            {
                GillTrace
            }

            public bool Can_Setup_VTd, Can_Setup_VTx, Can_Setup_TXT, Can_Setup_TPM, Can_Setup_ME, VA_Extensions, SPI_Flash_Reserves_Platform_Data_Region;
            public VA_VersionEnum VA_Version;
            public int Raw_VA_Version;
        }

        public bool TableValid { get; internal set; }
        public CpuCapabilities Cpu { get; internal set; }
        public ChipsetCapabilities Chipset { get; internal set; }
        public IchCapabilities Ich { get; internal set; }
        public MeCapabilities Me { get; internal set; }
        public TpmCapabilities Tpm { get; internal set; }
        public NetDevCapabilities NetDevs { get; internal set; }
        public BiosCapabilities Bios { get; internal set; }
    }

    public class HardwareAsset
    {
        public ComputerSystem ComputerSystem { get; private set; }
        public Processor[] CPUs { get; private set; }
        public MemoryModule[] MemoryModules { get; private set; }
        public BIOSInfo[] BIOSesInfo { get; private set; }
        public MediaDevice[] MediaDevices { get; private set; }
        public AmtInformation AmtInfo { get; private set; }
        public VproVerificationTable VproTable { get; private set; }

        internal HardwareAsset(string host)
        {
            ComputerSystem = new ComputerSystem { Manufacturer = "Simulated", Product = "AMT Desktop", SerialNumber = "SIM0001", Version = "1.0",
                UUID = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(host))) };
            CPUs = new Processor[] { new Processor { Version = "Simulated vPro CPU @ 3.00GHz", CurrentClockSpeed = 3000, Role = "Central Processor", MaxClockSpeed = 3600 } };
            MemoryModules = new MemoryModule[2];
            for (int i = 0; i < MemoryModules.Length; ++i)
            {
                MemoryModules[i] = new MemoryModule { Capacity = 4UL << 30, FormFactor = "DIMM", Speed = 1600, Type = "DDR3", BankLabel = "BANK " + i,
                    AssetTag = "", Manufacturer = "Simulated", PartNumber = "SIM-4G-1600", SerialNumber = "M000" + i };
            }
            BIOSesInfo = new BIOSInfo[] { new BIOSInfo { Vendor = "Simulated BIOS", Version = "1.0.0", ReleaseDate = "2012-06-01" } };
            MediaDevices = new MediaDevice[] { new MediaDevice { ModelNumber = "Simulated SATA Disk", SerialNumber = "D0001", MaxMediaSize = 500UL * 1000 * 1000 * 1000 / 1024 } };
            AmtInfo = new AmtInformation { InformationValid = true, AmtSupported = true, AmtEnabled = true, IDEREnabled = true, SOLEnabled = true,
                NetworkEnabled = true, KVM_available = true, BIOS_Reflash_available = false };
            VproTable = new VproVerificationTable
            {
                TableValid = true,
                Cpu = new VproVerificationTable.CpuCapabilities { VMX_enabled = true, SMX_enabled = true, LT_TXT_available = true, VTx_available = true, VTx_enabled = true },
                Chipset = new VproVerificationTable.ChipsetCapabilities { PCI_Device_ID_Number = 0x0150, VTd_available = true, VTd_enabled = true, TXT_available = true },
                Ich = new VproVerificationTable.IchCapabilities { PCI_Device_Device_Number = 31, PCI_Device_ID_Number = 0x1E44 },
                Me = new VproVerificationTable.MeCapabilities { MeEnabled = true, ASF_FW_supported = true, AMT_FW_supported = true, Standard_Manageability_supported = true,
                    KVM_supported = true, Local_Wakeup_Timer_supported = true, FWVersion = new VproVerificationTable.FirmwareVersion { MajorVersion = 8, MinorVersion = 1, Build = 1250 } },
                Tpm = new VproVerificationTable.TpmCapabilities { TPM_on_board = true, TPM_enabled = true, TCG_Spec_Major_Version = 1, TCG_Spec_Minor_Version = 2 },
                NetDevs = new VproVerificationTable.NetDevCapabilities { PCI_Device_Device_Number = 25, PCI_Device_ID_Number = 0x1502, WiredNIC = true },
                Bios = new VproVerificationTable.BiosCapabilities { Can_Setup_VTd = true, Can_Setup_VTx = true, Can_Setup_TXT = true, Can_Setup_TPM = true, Can_Setup_ME = true,
                    VA_Version = VproVerificationTable.BiosCapabilities.VA_VersionEnum.GillTrace, Raw_VA_Version = 3 }
            };
        }
    }
}
