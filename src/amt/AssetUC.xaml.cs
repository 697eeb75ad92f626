/*
 * Reads a machine's hardware inventory through an IAMTInstance and shows it as a WPF tree of
 * sections, which can be exported to a tab-indented text file and reloaded with a button. The
 * constructor starts a BackgroundWorker whose DoWork calls initTree, which reads each
 * HardwareAsset property on the worker thread and passes the result to one loader per section.
 * Each loader only queues its tree building onto the UI thread with Dispatcher.BeginInvoke, so the
 * worker can finish before the sections appear. They are queued at one priority and so appear in
 * the order initTree calls them. All nodes are built by CreateTreeItem, and SaveInventoryToFile
 * and AddItemsToFile read its two-TextBlock header layout back when exporting.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Intel.Manageability;

namespace IXSALIA.amt
{
    public partial class AssetUC : UserControl
    {

        /// <summary>
        /// Runs the hardware reads off the UI thread; its IsBusy flag is what keeps the constructor
        /// and the reload button from starting a second load while one is running.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgWork = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Source of every section's data; it is read only inside initTree, on the worker thread.
        /// </summary>
        private IAMTInstance amt;
        /// <summary>
        /// Starts loading as soon as the control is created; on a newly made worker IsBusy is
        /// false, so the first load always starts here.
        /// </summary>
        public AssetUC(IAMTInstance amt)
        {
            InitializeComponent();
            this.amt = amt;

            bgWork.WorkerReportsProgress = true;
            bgWork.WorkerSupportsCancellation = true;
            bgWork.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            bgWork.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            if (!this.bgWork.IsBusy)
            {
                this.bgWork.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so an exception thrown by a hardware read ends the worker
        /// and arrives in bw_RunWorkerCompleted as e.Error.
        /// </summary>
        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            initTree();
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends. A read that failed on the device is shown here.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
        }

        /// <summary>
        /// The property reads happen here on the worker thread, and each call only queues UI work,
        /// so this returns before any node exists. If one read throws, the sections queued before
        /// it still appear and the later ones are never queued.
        /// </summary>
        private void initTree()
        {
            LoadComputerInfo(amt.HardwareAsset.ComputerSystem);
            LoadProcessor(amt.HardwareAsset.CPUs);
            LoadMemory(amt.HardwareAsset.MemoryModules);
            AddBios(this.amt.HardwareAsset.BIOSesInfo);
            AddMediaDevices(amt.HardwareAsset.MediaDevices);
        }

        /// <summary>
        /// Adds one child per module under a single section and appends the summed capacity to the
        /// section header. Example: two modules of 4294967296 bytes each give a totalSize of
        /// 8589934592, which is formatted by formatSizeUlong. An empty array still adds the
        /// section, with a total of 0. This body runs later on the UI thread, so an exception
        /// inside it is not seen by the worker or by e.Error.
        /// </summary>
        private void LoadMemory(Intel.Manageability.HardwareAssets.MemoryModule[] modules)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                TreeViewItem title = new TreeViewItem();
                title.Header = "内存信息";
                UInt64 totalSize = 0;
                foreach (Intel.Manageability.HardwareAssets.MemoryModule item in modules)
                {
                    totalSize += item.Capacity;
                    // Group node whose header shows form factor, bank label and capacity; its
                    // value is empty, so no colon is added.
                    TreeViewItem node = CreateTreeItem(item.FormFactor.ToString() + " " + item.BankLabel + " [" + IXSALIA.util.StringUtils.formatSizeUlong(item.Capacity) + "]", "");
                    title.Items.Add(node);
                    node.Items.Add(CreateTreeItem("Size", IXSALIA.util.StringUtils.formatSizeUlong(item.Capacity)));
                    node.Items.Add(CreateTreeItem("Asset Tag", item.AssetTag));
                    node.Items.Add(CreateTreeItem("Bank Label", item.BankLabel));
                    node.Items.Add(CreateTreeItem("Form Factor", item.FormFactor.ToString()));
                    node.Items.Add(CreateTreeItem("Manufacturer", item.Manufacturer));
                    node.Items.Add(CreateTreeItem("Part Number", item.PartNumber));
                    node.Items.Add(CreateTreeItem("Serial Number", item.SerialNumber));
                    node.Items.Add(CreateTreeItem("Speed", item.Speed.ToString()));
                    node.Items.Add(CreateTreeItem("Type", item.Type.ToString()));

                }
                // The header is still a plain string here, so += appends the total text to it.
                title.Header += " [" + IXSALIA.util.StringUtils.formatSizeUlong(totalSize) + "]";
                AddTreeNode(title);
            }), new object[0]);
        }

        /// <summary>
        /// Adds one child per processor, labelled with its Version string, each holding current
        /// speed, role and maximum speed.
        /// </summary>
        private void LoadProcessor(Intel.Manageability.HardwareAssets.Processor[] procs)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                TreeViewItem title = new TreeViewItem();
                title.Header = "CPU处理器信息";
                foreach (Intel.Manageability.HardwareAssets.Processor item in procs)
                {
                    TreeViewItem node = CreateTreeItem(item.Version, "");
                    title.Items.Add(node);
                    node.Items.Add(CreateTreeItem("Current Clock Speed", item.CurrentClockSpeed.ToString()));
                    node.Items.Add(CreateTreeItem("Role", item.Role.ToString()));
                    node.Items.Add(CreateTreeItem("Max Clock Speed", item.MaxClockSpeed.ToString()));
                }
                AddTreeNode(title);
            }), new object[0]);
        }

        /// <summary>
        /// Adds the only section that starts expanded; its fields are flat leaves with no group
        /// nodes.
        /// </summary>
        private void LoadComputerInfo(Intel.Manageability.HardwareAssets.ComputerSystem system)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                TreeViewItem title = new TreeViewItem();
                title.Header = "计算机基本信息";
                title.IsExpanded = true;
                title.Items.Add(CreateTreeItem("Manufacturer", system.Manufacturer));
                title.Items.Add(CreateTreeItem("Product", system.Product));
                title.Items.Add(CreateTreeItem("Serial Number", system.SerialNumber));
                title.Items.Add(CreateTreeItem("UUID", system.UUID.ToString()));
                title.Items.Add(CreateTreeItem("Version", system.Version));
                AddTreeNode(title);
            }), new object[0]);
        }

        // Takes the title and value and puts it into a new treeviewitem.
        // For items without a value, pass in an empty stirng.
        private TreeViewItem CreateTreeItem(string title, string value)
        {
            // Builds a horizontal StackPanel with exactly two TextBlocks, title first and value
            // second. AddItemsToFile casts the header back to this layout, so changing it breaks
            // export. Both arguments are trimmed, so neither may be null.
            TreeViewItem item = new TreeViewItem();
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            TextBlock bTitle = new TextBlock();
            TextBlock bValue = new TextBlock();

            bTitle.TextAlignment = TextAlignment.Left;
            bValue.Padding = new System.Windows.Thickness(2, 2, 2, 2);

            bTitle.Text = title.Trim();
            // The colon goes only on items whose value is non-blank, so group nodes created with
            // an empty value show their title alone.
            if (value.Trim().Length > 0)
            {
                bTitle.Text += ": ";
            }
            bValue.Text = (value.Trim());
            // This replaces the padding set above, leaving the value with a left padding of 5 that
            // separates it from the title.
            bValue.Padding = new System.Windows.Thickness(5, 2, 2, 2);

            panel.Children.Add(bTitle);
            panel.Children.Add(bValue);

            item.Header = panel;

            return item;
        }

        /// <summary>
        /// Touches treeInventory, so it must run on the UI thread; every caller here invokes it
        /// inside a dispatcher delegate. The margin spaces the top-level sections apart.
        /// </summary>
        private void AddTreeNode(TreeViewItem item)
        {
           item.Margin = new Thickness(0.0, 4.0, 0.0, 4.0);
           treeInventory.Items.Add(item);
        }

        /// <summary>
        /// Unlike the other loaders, this adds one top-level section per BIOS entry, each with the
        /// same header, and adds nothing when the array is empty.
        /// </summary>
        private void AddBios(Intel.Manageability.HardwareAssets.BIOSInfo[] bioses)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (Intel.Manageability.HardwareAssets.BIOSInfo b in bioses)
                {
                    TreeViewItem title = new TreeViewItem();
                    title.Header = "主板信息";
                    title.Items.Add(CreateTreeItem("Vendor", b.Vendor));
                    title.Items.Add(CreateTreeItem("Version", b.Version));
                    title.Items.Add(CreateTreeItem("Release Date", b.ReleaseDate));
                    AddTreeNode(title);
                }

            }), new object[0]);
        }

        private void AddMediaDevices(Intel.Manageability.HardwareAssets.MediaDevice[] devices)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                TreeViewItem title = new TreeViewItem();
                title.Header = "媒体设备信息";
                foreach (Intel.Manageability.HardwareAssets.MediaDevice d in devices)
                {
                    // One group node per device, titled with its model number.
                    TreeViewItem node = CreateTreeItem(d.ModelNumber, "");
                    title.Items.Add(node);
                    node.Items.Add(CreateTreeItem("Model Number", d.ModelNumber));
                    // Size is reported in KB, convert to bytes.
                    node.Items.Add(CreateTreeItem("Max Size", IXSALIA.util.StringUtils.formatSizeUlong(d.MaxMediaSize * 1024)));
                    node.Items.Add(CreateTreeItem("Serial Number", d.SerialNumber));
                }
                AddTreeNode(title);
            }), new object[0]);
        }

        /// <summary>
        /// Writes each top-level header on its own line, then its children through AddItemsToFile
        /// with one tab of indent. Top-level headers are plain strings, so WriteLine prints their
        /// text.
        /// </summary>
        private void SaveInventoryToFile(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.SaveFileDialog savedialog = new System.Windows.Forms.SaveFileDialog();
            savedialog.Filter = "Excel Workbook (*.xlsx)|*.xlsx*";
            savedialog.FileName = "Asset Inventory.csv";
            if (savedialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // StreamWriter(string) overwrites any existing file at that path.
                System.IO.StreamWriter file = new System.IO.StreamWriter(savedialog.FileName);
                foreach (TreeViewItem item in treeInventory.Items)
                {
                    file.WriteLine(item.Header);
                    AddItemsToFile(item, ref file, 1);
                }
                file.Flush();
                file.Close();
            }
        }

        /// <summary>
        /// Writes recursion tabs before each child. A child with children writes only its title
        /// TextBlock and recurses one level deeper; a leaf writes both TextBlocks, each followed by
        /// ", ". Example: a memory module node is written at one tab as its title and ", ", and its
        /// Manufacturer leaf at two tabs as "Manufacturer: , " followed by the value and ", ".
        /// </summary>
        private void AddItemsToFile(TreeViewItem item, ref StreamWriter file, int recursion)
        {
            foreach (TreeViewItem childItem in item.Items)
            {
                for (int i = 0; i < recursion; i++)
                {
                    file.Write("\t");
                }
                if (childItem.HasItems)
                {
                    // Group nodes have an empty value, so only their title block is written.
                    file.Write(((TextBlock)((StackPanel)childItem.Header).Children[0]).Text + ", ");
                    file.WriteLine();
                    AddItemsToFile(childItem, ref file, recursion + 1);
                }
                else
                {
                    foreach (TextBlock textBlockItem in ((StackPanel)childItem.Header).Children) 
                    {
                        file.Write(textBlockItem.Text + ", ");
                    }
                    file.WriteLine();
                }
            }
            // A blank line ends each group, so a nested group is followed by its own blank line
            // and then by its parent's.
            file.WriteLine();
        }

        private void btnReflash_Click(object sender, RoutedEventArgs e)
        {
            // The tree is cleared first so the reload does not add a second copy of each section.
            // While the previous load is still running the click does nothing, and that load
            // finishes the tree.
            if (this.treeInventory.Items.Count > 0 && !this.bgWork.IsBusy)
            {
                this.treeInventory.Items.Clear();
            }
            if (!this.bgWork.IsBusy)
            {
                this.bgWork.RunWorkerAsync();
            }
        }
    }
}
