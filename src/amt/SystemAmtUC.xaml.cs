/*
 * Reads network settings, AMT state and vPro capability data from one AMT instance and shows them
 * as a WPF tree, then can write that tree out as an indented text file. A BackgroundWorker runs
 * InitTree off the UI thread, and each section is handed to the UI thread with a blocking
 * Dispatcher.Invoke that builds one top-level node from leaves made by CreateTreeItem and appends
 * it. The save handler walks the same nodes and relies on every child header being the StackPanel
 * of TextBlocks that CreateTreeItem builds. The refresh click clears the tree and starts the same
 * worker again.
 */
using System;
using System.ComponentModel;
using Intel.Manageability.HardwareAssets;
using Intel.Manageability.NetworkAdmin;
using System.Windows.Controls;
using System.Windows;
using Intel.Manageability.Exceptions;
using Intel.Manageability;
using System.IO;
using System.Windows.Forms;

namespace IXSALIA.amt
{
	/// <summary>
	/// 系统管理
	/// </summary>
	public partial class SystemAmtUC : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Device handle given to the constructor; every section is queried through it, so it must
		/// not be null.
		/// </summary>
		private IAMTInstance amt;

		/// <summary>
		/// One worker is reused for the first load and for every refresh, so its IsBusy flag is
		/// what keeps two loads from running at once.
		/// </summary>
		BackgroundWorker bgWork = new BackgroundWorker();

		public SystemAmtUC(IAMTInstance amt)
		{
			this.amt = amt;
			InitializeComponent();

			bgWork.WorkerReportsProgress = true;
			bgWork.WorkerSupportsCancellation = true;
			bgWork.DoWork += new DoWorkEventHandler(bw_DoWork);
			bgWork.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

			// The worker was just created, so this check passes and loading starts as soon as the
			// control exists.
			if (!bgWork.IsBusy)
			{
				bgWork.RunWorkerAsync();
			}
		}

		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on the worker thread; an exception thrown here ends the load and reaches
			// bw_RunWorkerCompleted as e.Error.
			this.InitTree();
		}

		// Runs on the UI thread once the worker ends. A query that failed on the device stops the
		// sections after it, and its message is shown here.
		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				System.Windows.MessageBox.Show(e.Error.Message);
			}
		}

		private void InitTree()
		{
			// The three device queries are evaluated here on the worker thread before each
			// dispatch, and this call order fixes the order of the top-level nodes: network, AMT
			// state, vPro.
			this.CreateIPTreeItem(amt.Config.NetworkAdmin.GetIPv4Settings());
			this.CreateAMTState(amt.HardwareAsset.AmtInfo);
			this.CreateVProTreeItem(amt.HardwareAsset.VproTable);
		}

		// Display the system's IP settings in a new tree node
		private void CreateIPTreeItem(IPv4Settings ipv4Settings)
		{
			// Invoke blocks the worker until the node is added, so the next section is not queried
			// until this one is shown.
			Dispatcher.Invoke(new Action(
					() =>
					{
						TreeViewItem topNode = new TreeViewItem();
						topNode.Header = "网络配置";
						topNode.IsExpanded = true;

						// Each leaf shows the setting as returned; CreateTreeItem trims it and
						// calls Trim on it, so a value must not be null.
						topNode.Items.Add(CreateTreeItem("IP地址", ipv4Settings.IPAddress));
						topNode.Items.Add(CreateTreeItem("默认网关", ipv4Settings.DefaultGateway));
						topNode.Items.Add(CreateTreeItem("子网掩码", ipv4Settings.SubnetMask));
						topNode.Items.Add(CreateTreeItem("DNS服务器", ipv4Settings.PrimaryDNS));
						topNode.Items.Add(CreateTreeItem("DNS服务器2", ipv4Settings.SecondaryDNS));

						AddTreeNode(topNode);
					}
				)
			);
		}

		// Display the system's AMT state in a new tree node
		private void CreateAMTState(AmtInformation AmtInfo)
		{
			Dispatcher.Invoke(new Action(
					() =>
					{
						// A ManageabilityException raised while building this node is written to
						// the console and the node is not added, but the load goes on to the vPro
						// section.
						try
						{
							TreeViewItem topNode = new TreeViewItem();
							topNode.Header = "AMT状态信息";


							// When the information is not valid the node is still added, with a
							// header and no children.
							if (AmtInfo.InformationValid)
							{
								// Each flag becomes a fixed label, 是/否 for support and 可用/不可用 for
								// the rest, so the tree never shows the raw booleans.
								if (AmtInfo.AmtSupported)
									topNode.Items.Add(CreateTreeItem("是否支持AMT功能", "是"));
								else
									topNode.Items.Add(CreateTreeItem("是否支持AMT功能", "否"));

								if (AmtInfo.AmtEnabled)
									topNode.Items.Add(CreateTreeItem("AMT状态", "可用"));
								else
									topNode.Items.Add(CreateTreeItem("AMT状态", "不可用"));

								if (AmtInfo.IDEREnabled)
									topNode.Items.Add(CreateTreeItem("IDEr状态", "可用"));
								else
									topNode.Items.Add(CreateTreeItem("IDEr状态", "不可用"));

								if (AmtInfo.SOLEnabled)
									topNode.Items.Add(CreateTreeItem("SOL状态", "可用"));
								else
									topNode.Items.Add(CreateTreeItem("SOL状态", "不可用"));

								if (AmtInfo.NetworkEnabled)
									topNode.Items.Add(CreateTreeItem("网络状态", "可用"));
								else
									topNode.Items.Add(CreateTreeItem("网络状态", "不可用"));

								if (AmtInfo.KVM_available)
									topNode.Items.Add(CreateTreeItem("KVM状态", "可用"));
								else
									topNode.Items.Add(CreateTreeItem("KVM状态", "不可用"));

								if (AmtInfo.BIOS_Reflash_available)
									topNode.Items.Add(CreateTreeItem("主板刷新", "可用"));
								else
									topNode.Items.Add(CreateTreeItem("主板刷新", "不可用"));
							}
							AddTreeNode(topNode);
						}
						catch (ManageabilityException e)
						{
							Console.WriteLine(e.Message);
						}
					}
				)
			);
		}

		private void CreateVProTreeItem(VproVerificationTable VproTable)
		{
			Dispatcher.Invoke(new Action(
				() =>
				{
					try
					{
						TreeViewItem topNode = new TreeViewItem();
						topNode.Header = "VPro版本信息";

						// As with the AMT node, an invalid table still yields an empty headed
						// node.
						if (VproTable.TableValid == true)
						{
							// CPU
							TreeViewItem itemCPU = CreateTreeItem("CPU功能", "");
							topNode.Items.Add(itemCPU);
							itemCPU.Items.Add(CreateTreeItem("tVMX_enabled", VproTable.Cpu.VMX_enabled.ToString()));
							itemCPU.Items.Add(CreateTreeItem("tSMX_enabled", VproTable.Cpu.SMX_enabled.ToString()));
							itemCPU.Items.Add(CreateTreeItem("LT_TXT_available", VproTable.Cpu.LT_TXT_available.ToString()));
							itemCPU.Items.Add(CreateTreeItem("VTx_available", VproTable.Cpu.VTx_available.ToString()));
							itemCPU.Items.Add(CreateTreeItem("VTx_enabled", VproTable.Cpu.VTx_enabled.ToString()));
							itemCPU.Items.Add(CreateTreeItem("NumReserved", VproTable.Cpu.NumReserved.ToString()));

							//Chipset
							TreeViewItem itemChipset = CreateTreeItem("芯片功能", "");
							topNode.Items.Add(itemChipset);
							itemChipset.Items.Add(CreateTreeItem("PCI_Device_Function_Number", VproTable.Chipset.PCI_Device_Function_Number.ToString()));
							itemChipset.Items.Add(CreateTreeItem("PCI_Device_Device_Number", VproTable.Chipset.PCI_Device_Device_Number.ToString()));
							itemChipset.Items.Add(CreateTreeItem("PCI_Device_ID_Number", VproTable.Chipset.PCI_Device_ID_Number.ToString()));
							itemChipset.Items.Add(CreateTreeItem("VTd_available", VproTable.Chipset.VTd_available.ToString()));
							itemChipset.Items.Add(CreateTreeItem("VTd_enabled", VproTable.Chipset.VTd_enabled.ToString()));
							itemChipset.Items.Add(CreateTreeItem("TXT_available", VproTable.Chipset.TXT_available.ToString()));
							itemChipset.Items.Add(CreateTreeItem("TXT_enabled", VproTable.Chipset.TXT_enabled.ToString()));

							//ICH
							TreeViewItem itemICH = CreateTreeItem("ICH功能", "");
							topNode.Items.Add(itemICH);
							itemICH.Items.Add(CreateTreeItem("PCI_Device_Function_Number", VproTable.Ich.PCI_Device_Function_Number.ToString()));
							itemICH.Items.Add(CreateTreeItem("PCI_Device_Device_Number", VproTable.Ich.PCI_Device_Device_Number.ToString()));
							itemICH.Items.Add(CreateTreeItem("PCI_Device_ID_Number", VproTable.Ich.PCI_Device_ID_Number.ToString()));
							itemICH.Items.Add(CreateTreeItem("PCI_Device_Bus_Number", VproTable.Ich.PCI_Device_Bus_Number.ToString()));

							//Me
							TreeViewItem itemME = CreateTreeItem("ME功能", "");
							topNode.Items.Add(itemME);
							itemME.Items.Add(CreateTreeItem("MeEnabled", VproTable.Me.MeEnabled.ToString()));
							itemME.Items.Add(CreateTreeItem("QST_FW_supported", VproTable.Me.QST_FW_supported.ToString()));
							itemME.Items.Add(CreateTreeItem("ASF_FW_supported", VproTable.Me.ASF_FW_supported.ToString()));
							itemME.Items.Add(CreateTreeItem("AMT_FW_supported", VproTable.Me.AMT_FW_supported.ToString()));
							itemME.Items.Add(CreateTreeItem("Standard_Manageability_supported", VproTable.Me.Standard_Manageability_supported.ToString()));
							itemME.Items.Add(CreateTreeItem("Small_Buisness_supported", VproTable.Me.Small_Buisness_supported.ToString()));
							itemME.Items.Add(CreateTreeItem("Manageability_Upgrade_supported", VproTable.Me.Manageability_Upgrade_supported.ToString()));
							itemME.Items.Add(CreateTreeItem("AT_supported", VproTable.Me.AT_supported.ToString()));
							itemME.Items.Add(CreateTreeItem("KVM_supported", VproTable.Me.KVM_supported.ToString()));
							itemME.Items.Add(CreateTreeItem("Local_Wakeup_Timer_supported", VproTable.Me.Local_Wakeup_Timer_supported.ToString()));

							//ME FW Version
							TreeViewItem itemMeFW = CreateTreeItem("固件版本", "");
							topNode.Items.Add(itemMeFW);
							itemMeFW.Items.Add(CreateTreeItem("MajorVersion", VproTable.Me.FWVersion.MajorVersion.ToString()));
							itemMeFW.Items.Add(CreateTreeItem("MinorVersion", VproTable.Me.FWVersion.MinorVersion.ToString()));
							itemMeFW.Items.Add(CreateTreeItem("Build", VproTable.Me.FWVersion.Build.ToString()));
							itemMeFW.Items.Add(CreateTreeItem("Hotfix", VproTable.Me.FWVersion.Hotfix.ToString()));

							//TPM
							TreeViewItem itemTPM = CreateTreeItem("TPM功能", "");
							topNode.Items.Add(itemTPM);
							itemTPM.Items.Add(CreateTreeItem("TPM_on_board", VproTable.Tpm.TPM_on_board.ToString()));
							itemTPM.Items.Add(CreateTreeItem("TPM_enabled", VproTable.Tpm.TPM_enabled.ToString()));
							itemTPM.Items.Add(CreateTreeItem("TCG_Spec_Major_Version", VproTable.Tpm.TCG_Spec_Major_Version.ToString()));
							itemTPM.Items.Add(CreateTreeItem("TCG_Spec_Minor_Version", VproTable.Tpm.TCG_Spec_Minor_Version.ToString()));

							//网络设备
							TreeViewItem itemNetdev = CreateTreeItem("网络设备", "");
							topNode.Items.Add(itemNetdev);
							itemNetdev.Items.Add(CreateTreeItem("PCI_Device_Function_Number", VproTable.NetDevs.PCI_Device_Function_Number.ToString()));
							itemNetdev.Items.Add(CreateTreeItem("PCI_Device_Device_Number", VproTable.NetDevs.PCI_Device_Device_Number.ToString()));
							itemNetdev.Items.Add(CreateTreeItem("PCI_Device_Bus_Number", VproTable.NetDevs.PCI_Device_Bus_Number.ToString()));
							itemNetdev.Items.Add(CreateTreeItem("PCI_Device_ID_Number", VproTable.NetDevs.PCI_Device_ID_Number.ToString()));
							itemNetdev.Items.Add(CreateTreeItem("WiredNIC", VproTable.NetDevs.WiredNIC.ToString()));
							itemNetdev.Items.Add(CreateTreeItem("WirelessNIC1", VproTable.NetDevs.WirelessNIC1.ToString()));
							itemNetdev.Items.Add(CreateTreeItem("WirelessNIC2", VproTable.NetDevs.WirelessNIC2.ToString()));

							//主板
							TreeViewItem itemBios = CreateTreeItem("主板功能", "");
							topNode.Items.Add(itemBios);
							itemBios.Items.Add(CreateTreeItem("Can_Setup_VTd", VproTable.Bios.Can_Setup_VTd.ToString()));
							itemBios.Items.Add(CreateTreeItem("Can_Setup_VTx", VproTable.Bios.Can_Setup_VTx.ToString()));
							itemBios.Items.Add(CreateTreeItem("Can_Setup_TXT", VproTable.Bios.Can_Setup_TXT.ToString()));
							itemBios.Items.Add(CreateTreeItem("Can_Setup_TPM", VproTable.Bios.Can_Setup_TPM.ToString()));
							itemBios.Items.Add(CreateTreeItem("Can_Setup_ME", VproTable.Bios.Can_Setup_ME.ToString()));
							itemBios.Items.Add(CreateTreeItem("SPI_Flash_Reserves_Platform_Data_Region", VproTable.Bios.SPI_Flash_Reserves_Platform_Data_Region.ToString()));
							// Only the GillTrace version also adds the raw version number; every
							// other value shows just the enum name.
							if (VproTable.Bios.VA_Version == VproVerificationTable.BiosCapabilities.VA_VersionEnum.GillTrace)
							{
								itemBios.Items.Add(CreateTreeItem("VA_Version", VproTable.Bios.VA_Version.ToString()));
								itemBios.Items.Add(CreateTreeItem("Raw_VA_Version", VproTable.Bios.Raw_VA_Version.ToString()));
							}
							else
							{
								itemBios.Items.Add(CreateTreeItem("VA_Version", VproTable.Bios.VA_Version.ToString()));
							}
						}
						AddTreeNode(topNode);
					}
					catch (ManageabilityException e)
					{
						Console.WriteLine("Failed to get information from the Intel AMT");
						Console.WriteLine("\n" + e.Message);
					}
				}));
		}

		// Create a TreeViewItem on the fly
		private TreeViewItem CreateTreeItem(String title, String value)
		{
			// Builds a horizontal panel holding a title block and a value block and uses it as the
			// item header, which is the shape AddItemsToFile casts to when saving.
			TreeViewItem item = new TreeViewItem();
			StackPanel panel = new StackPanel();
			panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
			TextBlock bTitle = new TextBlock();
			TextBlock bValue = new TextBlock();

			//Set some alignment
			bTitle.TextAlignment = System.Windows.TextAlignment.Left;
			// This padding is replaced at the later assignment, so the value block ends with a
			// left padding of 5.
			bValue.Padding = new System.Windows.Thickness(2, 2, 2, 2);

			bTitle.Text = title.Trim();
			// The colon goes only after a title whose value is non-blank: ("AMT状态", "可用") shows
			// "AMT状态: " then "可用", while ("CPU功能", "") shows just "CPU功能".
			if (value.Trim().Length > 0)
			{
				bTitle.Text += ": ";
			}
			bValue.Text = value.Trim();

			bValue.Padding = new System.Windows.Thickness(5, 2, 2, 2);

			panel.Children.Add(bTitle);
			panel.Children.Add(bValue);

			item.Header = panel;
			return item;
		}

		// Add a TreeViewItem to a TreeView
		private void AddTreeNode(TreeViewItem item)
		{
			//Let's add some padding to the treeview items so they are a little more spaced out
			item.Margin = new Thickness(0, 4, 0, 4);
			// Items are only ever appended, so the tree grows with each load unless it is cleared
			// first.
			treeInventory.Items.Add(item);
		}

		// Save the tree's contents to a CSV file
		private void SaveInventoryToFile(object sender, RoutedEventArgs e)
		{
			// This is the Windows Forms dialog, which is why the result is compared with
			// DialogResult.OK.
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Excel Workbook (*.xlsx)|*.xlsx*";
			saveFileDialog.FileName = "Asset Inventory.csv";
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				//Get the file to write this inventory to
				StreamWriter file = new StreamWriter(saveFileDialog.FileName);

				foreach (TreeViewItem item in treeInventory.Items)
				{
					// Top-level headers are plain strings, so this writes the section name; their
					// children go through AddItemsToFile starting at one tab of indent.
					file.WriteLine(item.Header);
					//Recursively interate through the tree
					AddItemsToFile(item, ref file, 1);
				}

				//Close the file
				file.Flush();
				// Closing the writer releases the file; the Flush before it pushes out any
				// buffered text.
				file.Close();
			}
		}

		// Go through all TreeItems in the TreeView and write them to the file
		// as CSV data
		private void AddItemsToFile(TreeViewItem item, ref StreamWriter file, int recursion)
		{
			//At the item level, we have a collection off items
			foreach (TreeViewItem childItem in item.Items)
			{
				// The recursion value is the indent depth: one tab per level, so a group's
				// children are written with one more tab than the group.
				for (Int32 i = 0; i < recursion; i++)
				{
					file.Write("\t");
				}
				//If the item's child items themselves have children, dig in deeper
				if (childItem.HasItems == true)
				{
					//The first element of the child item's header is the title of the tree item
					file.Write(((System.Windows.Controls.TextBlock)((System.Windows.Controls.StackPanel)(childItem.Header)).Children[0]).Text + ", ");
					file.WriteLine();

					// Recurses with one more level of indent, so a grandchild under CPU功能 starts
					// with two tabs.
					AddItemsToFile(childItem, ref file, recursion + 1);
				}
				//The child item is the bottom-most level, so output its contents
				else
				{
					//For each text item, write it to the file
					foreach (TextBlock textBlockItem in ((System.Windows.Controls.StackPanel)(childItem.Header)).Children)
					{
						// A leaf writes every block followed by ", "; a title already holding ": "
						// gives lines such as "\tAMT状态: , 可用, ".
						file.Write(textBlockItem.Text + ", ");
					}
					file.WriteLine();
				}
			}
			// A blank line follows the children of each node, so every group ends with an empty
			// line in the file.
			file.WriteLine();
		}
		private void btnReflash_Click(object sender, RoutedEventArgs e)
		{
			// The old nodes are cleared before the worker starts again, because InitTree only ever
			// appends new top-level nodes. While a load is still running the click does nothing,
			// and that load finishes the tree.
			if (treeInventory.Items.Count > 0 && !bgWork.IsBusy)
			{
				treeInventory.Items.Clear();
			}
			if (!bgWork.IsBusy)
			{
				// Starts the same InitTree load as the constructor; bw_RunWorkerCompleted again
				// reports any failure.
				bgWork.RunWorkerAsync();
			}
		}
	}
}
