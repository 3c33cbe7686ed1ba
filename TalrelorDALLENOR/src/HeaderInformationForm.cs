/*
 * A window that compares flash header fields from two sources side by side: networked instruments
 * on the left and SFT files on the right. The constructor fills an instrument list and a file list
 * from the LoaderUtility it is given. Selecting a row in either list looks up that entry's
 * FlashHeader and writes its fields into one of two columns of value labels. Both lists get a
 * first item selected at the end of construction, so both columns show data as soon as the form
 * opens. Adding a file stores its parsed header in the shared utility before the list selects it.
 */
namespace Talrelor.DALLENOR
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    public class HeaderInformationForm : System.Windows.Forms.Form
    {
        #region Designer Generated Private Variables
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lbl_IMGcheckField;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label ProdName;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Value labels at x = 112 show the header of the selected instrument. The unsuffixed name
        /// set is written only by updateFlashHeaderInfo.
        /// </summary>
        private System.Windows.Forms.Label lbl_SerialNumberValue;
        private System.Windows.Forms.Label lbl_VersionValue;
        private System.Windows.Forms.Label lbl_ProdNameValue;
        private System.Windows.Forms.Label lbl_ItisApplicationValue;
        private System.Windows.Forms.Label lbl_EntryAddressValue;
        private System.Windows.Forms.Label lbl_EndAddressValue;
        private System.Windows.Forms.Label lbl_LoadAddressValue;
        private System.Windows.Forms.Label lbl_productIDValue;
        private System.Windows.Forms.Label lbl_personalityIDValue;
        private System.Windows.Forms.Label lbl_FILEcheckFieldValue;
        private System.Windows.Forms.Label lbl_IMGcheckFieldValue;
        private System.Windows.Forms.Label lbl_ItisApplication;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label lbl_ProdIDValue;
        private System.Windows.Forms.Label lbl_CPUIDValue;
        private System.Windows.Forms.Label lbl_PerIDValue;
        #endregion

        private System.Windows.Forms.ListView lv_Instruments;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ListBox lb_SFTFiles;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        /// <summary>
        /// The "2" labels at x = 236 form the SFT file column and are written only by
        /// updateFlashHeaderInfo2.
        /// </summary>
        private System.Windows.Forms.Label lbl_SerialNumberValue2;
        private System.Windows.Forms.Label lbl_VersionValue2;
        private System.Windows.Forms.Label lbl_ProdNameValue2;
        private System.Windows.Forms.Label lbl_ItisApplicationValue2;
        private System.Windows.Forms.Label lbl_EntryAddressValue2;
        private System.Windows.Forms.Label lbl_EndAddressValue2;
        private System.Windows.Forms.Label lbl_LoadAddressValue2;
        private System.Windows.Forms.Label lbl_productIDValue2;
        private System.Windows.Forms.Label lbl_personalityIDValue2;
        private System.Windows.Forms.Label lbl_FILEcheckFieldValue2;
        private System.Windows.Forms.Label lbl_IMGcheckFieldValue2;
        private System.Windows.Forms.Label lbl_ProdIDValue2;
        private System.Windows.Forms.Label lbl_CPUIDValue2;
        private System.Windows.Forms.Label lbl_PerIDValue2;
        /// <summary>
        /// Shared with the caller. The form reads LoadingInfos and FileFlashHeaders from it and
        /// also adds new file headers to FileFlashHeaders, so the caller sees those additions.
        /// </summary>
        private LoaderUtility loaderUtility = null;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        #region Designer Generated Private Methods
        private System.ComponentModel.IContainer components = null;

        public HeaderInformationForm(LoaderUtility lu)
        {
            // Must be assigned before any selection is made below, because the selection handlers
            // read this field.
            loaderUtility = lu;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //Update UI controls
            foreach (LoaderUtility.InstrumentLoadingInfo li in loaderUtility.LoadingInfos.Values)
            {
                // The match is exact and case-sensitive. Any other loader type is left out of the
                // list.
                if (li.LoaderType == "ElleRel")
                {
                    // Subitems follow column order: ID, IP, MAC, Version.
                    ListViewItem item = new ListViewItem(new string[] {
                                    li.WDHCPInstrumentInfo.InstrumentID,
                                    li.IPAddress,
                                    LoaderUtility.GetMACAddress(li.IPAddress).ToUpper(),
                                    li.WDHCPInstrumentInfo.InstrumentVersion});
                    // The selection handler uses this tag as the key into LoadingInfos, so it must
                    // equal that entry's dictionary key.
                    item.Tag = li.IPAddress;
                    lv_Instruments.Items.Add(item);
                }
            }
            // Selecting here raises ItemSelectionChanged, which fills the instrument column. With
            // no matching instruments the column keeps its designer defaults.
            if (lv_Instruments.Items.Count > 0)
                lv_Instruments.Items[0].Selected = true;

            foreach (string filePath in loaderUtility.FileFlashHeaders.Keys)
            {
                // Each path is a key of FileFlashHeaders, and the selection handler looks it up
                // again by that key.
                lb_SFTFiles.Items.Add(filePath);
            }
            if (lb_SFTFiles.Items.Count > 0)
                lb_SFTFiles.SelectedIndex = 0;
        }
        #endregion

        private void lv_Instruments_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void lv_Instruments_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // The event fires for deselection too. Ignoring that case leaves the last header on
            // screen while the user switches rows.
            if (e.IsSelected)
            {
                // A failed lookup here would throw inside a UI event, so only tags set from
                // entries in the same dictionary should reach this line. An instrument that did
                // not answer has no header and shows an empty one.
                updateFlashHeaderInfo(loaderUtility.LoadingInfos[(string)(e.Item.Tag)].InstrumentFlashHeader ?? new Talrelor.FlashHeader());
            }
        }

        private void lb_SFTFiles_SelectedValueChanged(object sender, EventArgs e)
        {
            // The item is a path string put there by the constructor or by the Add button.
            string filePath = (string)lb_SFTFiles.SelectedItem;
            updateFlashHeaderInfo2(loaderUtility.FileFlashHeaders[filePath]);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "SFT Files (*.sft)|*.sft";
                dialog.Title = AutoLoaderResource.Dialog_Open_Caption;
                // Items.Contains compares strings by value, so picking the same path again adds
                // nothing. The header is not re-read in that case.
                if (dialog.ShowDialog(this) == DialogResult.OK && !lb_SFTFiles.Items.Contains(dialog.FileName))
                {
                    // The header is stored before the list changes because the selection two lines
                    // down triggers a lookup of this key. If the FlashHeader constructor throws,
                    // neither the dictionary nor the list is changed.
                    loaderUtility.FileFlashHeaders[dialog.FileName] = new Talrelor.FlashHeader(dialog.FileName);
                    // Items.Add returns the new index. Selecting it raises SelectedValueChanged,
                    // which shows the new file's header at once.
                    lb_SFTFiles.SelectedIndex = lb_SFTFiles.Items.Add(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Fills the instrument column. Numeric fields are written as "0x" plus eight upper-case
        /// hex digits, zero-padded: a value of 0x1A2B becomes "0x00001A2B".
        /// </summary>
        private void updateFlashHeaderInfo(Talrelor.FlashHeader fh)
        {
            lbl_IMGcheckFieldValue.Text = String.Format("0x{0:X8}", fh.IMGcheckField);
            lbl_FILEcheckFieldValue.Text = String.Format("0x{0:X8}", fh.FILEcheckField);
            lbl_ProdNameValue.Text = fh.ProdName;
            lbl_VersionValue.Text = fh.Version;
            lbl_SerialNumberValue.Text = fh.SerialNumber;
            lbl_productIDValue.Text = String.Format("0x{0:X8}", fh.prodIDExt);
            lbl_personalityIDValue.Text = String.Format("0x{0:X8}", fh.productID);
            lbl_LoadAddressValue.Text = String.Format("0x{0:X8}", fh.LoadAddress);
            lbl_EndAddressValue.Text = String.Format("0x{0:X8}", fh.EndAddress);
            lbl_EntryAddressValue.Text = String.Format("0x{0:X8}", fh.EntryAddress);
            lbl_ItisApplicationValue.Text = String.Format("0x{0:X8}", fh.ItisApplication);
            // These three use default ToString formatting rather than the padded hex used above.
            lbl_CPUIDValue.Text = fh.CPUID.ToString();
            lbl_PerIDValue.Text = fh.PersonalityID.ToString();
            lbl_ProdIDValue.Text = fh.ProductID.ToString();
        }

        /// <summary>
        /// Mirrors updateFlashHeaderInfo field for field, but writes to the file column. A field
        /// added to one method needs the same line here, or the two columns stop lining up.
        /// </summary>
        private void updateFlashHeaderInfo2(Talrelor.FlashHeader fh)
        {
            lbl_IMGcheckFieldValue2.Text = String.Format("0x{0:X8}", fh.IMGcheckField);
            lbl_FILEcheckFieldValue2.Text = String.Format("0x{0:X8}", fh.FILEcheckField);
            lbl_ProdNameValue2.Text = fh.ProdName;
            lbl_VersionValue2.Text = fh.Version;
            lbl_SerialNumberValue2.Text = fh.SerialNumber;
            lbl_productIDValue2.Text = String.Format("0x{0:X8}", fh.prodIDExt);
            lbl_personalityIDValue2.Text = String.Format("0x{0:X8}", fh.productID);
            lbl_LoadAddressValue2.Text = String.Format("0x{0:X8}", fh.LoadAddress);
            lbl_EndAddressValue2.Text = String.Format("0x{0:X8}", fh.EndAddress);
            lbl_EntryAddressValue2.Text = String.Format("0x{0:X8}", fh.EntryAddress);
            lbl_ItisApplicationValue2.Text = String.Format("0x{0:X8}", fh.ItisApplication);
            lbl_CPUIDValue2.Text = fh.CPUID.ToString();
            lbl_PerIDValue2.Text = fh.PersonalityID.ToString();
            lbl_ProdIDValue2.Text = fh.ProductID.ToString();
        }

        #region
        /// <summary>
        /// Disposes the designer container only on an explicit dispose, then lets the base Form
        /// dispose its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// Builds the layout in three columns: captions at x = 6, instrument values at x = 112 and
        /// file values at x = 236, all sharing the same y positions. It also wires the list,
        /// listbox and button events. The placeholder texts "Not Available", "0x00000000" and
        /// "0000" remain until a selection replaces them.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbl_ProdIDValue2 = new System.Windows.Forms.Label();
            this.lbl_CPUIDValue2 = new System.Windows.Forms.Label();
            this.lbl_PerIDValue2 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.lbl_SerialNumberValue2 = new System.Windows.Forms.Label();
            this.lbl_VersionValue2 = new System.Windows.Forms.Label();
            this.lbl_ProdNameValue2 = new System.Windows.Forms.Label();
            this.lbl_ItisApplicationValue2 = new System.Windows.Forms.Label();
            this.lbl_EntryAddressValue2 = new System.Windows.Forms.Label();
            this.lbl_EndAddressValue2 = new System.Windows.Forms.Label();
            this.lbl_LoadAddressValue2 = new System.Windows.Forms.Label();
            this.lbl_productIDValue2 = new System.Windows.Forms.Label();
            this.lbl_personalityIDValue2 = new System.Windows.Forms.Label();
            this.lbl_FILEcheckFieldValue2 = new System.Windows.Forms.Label();
            this.lbl_IMGcheckFieldValue2 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.lbl_ProdIDValue = new System.Windows.Forms.Label();
            this.lbl_CPUIDValue = new System.Windows.Forms.Label();
            this.lbl_PerIDValue = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.lbl_SerialNumberValue = new System.Windows.Forms.Label();
            this.lbl_VersionValue = new System.Windows.Forms.Label();
            this.lbl_ProdNameValue = new System.Windows.Forms.Label();
            this.lbl_ItisApplicationValue = new System.Windows.Forms.Label();
            this.lbl_EntryAddressValue = new System.Windows.Forms.Label();
            this.lbl_EndAddressValue = new System.Windows.Forms.Label();
            this.lbl_LoadAddressValue = new System.Windows.Forms.Label();
            this.lbl_productIDValue = new System.Windows.Forms.Label();
            this.lbl_personalityIDValue = new System.Windows.Forms.Label();
            this.lbl_FILEcheckFieldValue = new System.Windows.Forms.Label();
            this.lbl_IMGcheckFieldValue = new System.Windows.Forms.Label();
            this.lbl_ItisApplication = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ProdName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lbl_IMGcheckField = new System.Windows.Forms.Label();
            this.lv_Instruments = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.lb_SFTFiles = new System.Windows.Forms.ListBox();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbl_ProdIDValue2);
            this.groupBox1.Controls.Add(this.lbl_CPUIDValue2);
            this.groupBox1.Controls.Add(this.lbl_PerIDValue2);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.lbl_SerialNumberValue2);
            this.groupBox1.Controls.Add(this.lbl_VersionValue2);
            this.groupBox1.Controls.Add(this.lbl_ProdNameValue2);
            this.groupBox1.Controls.Add(this.lbl_ItisApplicationValue2);
            this.groupBox1.Controls.Add(this.lbl_EntryAddressValue2);
            this.groupBox1.Controls.Add(this.lbl_EndAddressValue2);
            this.groupBox1.Controls.Add(this.lbl_LoadAddressValue2);
            this.groupBox1.Controls.Add(this.lbl_productIDValue2);
            this.groupBox1.Controls.Add(this.lbl_personalityIDValue2);
            this.groupBox1.Controls.Add(this.lbl_FILEcheckFieldValue2);
            this.groupBox1.Controls.Add(this.lbl_IMGcheckFieldValue2);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.lbl_ProdIDValue);
            this.groupBox1.Controls.Add(this.lbl_CPUIDValue);
            this.groupBox1.Controls.Add(this.lbl_PerIDValue);
            this.groupBox1.Controls.Add(this.label23);
            this.groupBox1.Controls.Add(this.label22);
            this.groupBox1.Controls.Add(this.label21);
            this.groupBox1.Controls.Add(this.lbl_SerialNumberValue);
            this.groupBox1.Controls.Add(this.lbl_VersionValue);
            this.groupBox1.Controls.Add(this.lbl_ProdNameValue);
            this.groupBox1.Controls.Add(this.lbl_ItisApplicationValue);
            this.groupBox1.Controls.Add(this.lbl_EntryAddressValue);
            this.groupBox1.Controls.Add(this.lbl_EndAddressValue);
            this.groupBox1.Controls.Add(this.lbl_LoadAddressValue);
            this.groupBox1.Controls.Add(this.lbl_productIDValue);
            this.groupBox1.Controls.Add(this.lbl_personalityIDValue);
            this.groupBox1.Controls.Add(this.lbl_FILEcheckFieldValue);
            this.groupBox1.Controls.Add(this.lbl_IMGcheckFieldValue);
            this.groupBox1.Controls.Add(this.lbl_ItisApplication);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.ProdName);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.lbl_IMGcheckField);
            this.groupBox1.Location = new System.Drawing.Point(551, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(367, 345);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "FlashHeader Information";
            // 
            // lbl_ProdIDValue2
            // 
            this.lbl_ProdIDValue2.Location = new System.Drawing.Point(236, 317);
            this.lbl_ProdIDValue2.Name = "lbl_ProdIDValue2";
            this.lbl_ProdIDValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_ProdIDValue2.TabIndex = 43;
            this.lbl_ProdIDValue2.Text = "0000";
            this.lbl_ProdIDValue2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_CPUIDValue2
            // 
            this.lbl_CPUIDValue2.Location = new System.Drawing.Point(236, 299);
            this.lbl_CPUIDValue2.Name = "lbl_CPUIDValue2";
            this.lbl_CPUIDValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_CPUIDValue2.TabIndex = 42;
            this.lbl_CPUIDValue2.Text = "0000";
            this.lbl_CPUIDValue2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_PerIDValue2
            // 
            this.lbl_PerIDValue2.Location = new System.Drawing.Point(236, 279);
            this.lbl_PerIDValue2.Name = "lbl_PerIDValue2";
            this.lbl_PerIDValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_PerIDValue2.TabIndex = 41;
            this.lbl_PerIDValue2.Text = "0000";
            this.lbl_PerIDValue2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(236, 19);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(118, 16);
            this.label10.TabIndex = 40;
            this.label10.Text = "SFT File";
            this.label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_SerialNumberValue2
            // 
            this.lbl_SerialNumberValue2.Location = new System.Drawing.Point(236, 146);
            this.lbl_SerialNumberValue2.Name = "lbl_SerialNumberValue2";
            this.lbl_SerialNumberValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_SerialNumberValue2.TabIndex = 39;
            this.lbl_SerialNumberValue2.Text = "Not Available";
            this.lbl_SerialNumberValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_VersionValue2
            // 
            this.lbl_VersionValue2.Location = new System.Drawing.Point(236, 114);
            this.lbl_VersionValue2.Name = "lbl_VersionValue2";
            this.lbl_VersionValue2.Size = new System.Drawing.Size(118, 32);
            this.lbl_VersionValue2.TabIndex = 38;
            this.lbl_VersionValue2.Text = "Not Available";
            this.lbl_VersionValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_ProdNameValue2
            // 
            this.lbl_ProdNameValue2.Location = new System.Drawing.Point(236, 82);
            this.lbl_ProdNameValue2.Name = "lbl_ProdNameValue2";
            this.lbl_ProdNameValue2.Size = new System.Drawing.Size(118, 32);
            this.lbl_ProdNameValue2.TabIndex = 37;
            this.lbl_ProdNameValue2.Text = "Not Available";
            this.lbl_ProdNameValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_ItisApplicationValue2
            // 
            this.lbl_ItisApplicationValue2.Location = new System.Drawing.Point(236, 242);
            this.lbl_ItisApplicationValue2.Name = "lbl_ItisApplicationValue2";
            this.lbl_ItisApplicationValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_ItisApplicationValue2.TabIndex = 36;
            this.lbl_ItisApplicationValue2.Text = "0x00000000";
            this.lbl_ItisApplicationValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_EntryAddressValue2
            // 
            this.lbl_EntryAddressValue2.Location = new System.Drawing.Point(236, 226);
            this.lbl_EntryAddressValue2.Name = "lbl_EntryAddressValue2";
            this.lbl_EntryAddressValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_EntryAddressValue2.TabIndex = 35;
            this.lbl_EntryAddressValue2.Text = "0x00000000";
            this.lbl_EntryAddressValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_EndAddressValue2
            // 
            this.lbl_EndAddressValue2.Location = new System.Drawing.Point(236, 210);
            this.lbl_EndAddressValue2.Name = "lbl_EndAddressValue2";
            this.lbl_EndAddressValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_EndAddressValue2.TabIndex = 34;
            this.lbl_EndAddressValue2.Text = "0x00000000";
            this.lbl_EndAddressValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_LoadAddressValue2
            // 
            this.lbl_LoadAddressValue2.Location = new System.Drawing.Point(236, 194);
            this.lbl_LoadAddressValue2.Name = "lbl_LoadAddressValue2";
            this.lbl_LoadAddressValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_LoadAddressValue2.TabIndex = 33;
            this.lbl_LoadAddressValue2.Text = "0x00000000";
            this.lbl_LoadAddressValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_productIDValue2
            // 
            this.lbl_productIDValue2.Location = new System.Drawing.Point(236, 178);
            this.lbl_productIDValue2.Name = "lbl_productIDValue2";
            this.lbl_productIDValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_productIDValue2.TabIndex = 32;
            this.lbl_productIDValue2.Text = "0x00000000";
            this.lbl_productIDValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_personalityIDValue2
            // 
            this.lbl_personalityIDValue2.Location = new System.Drawing.Point(236, 162);
            this.lbl_personalityIDValue2.Name = "lbl_personalityIDValue2";
            this.lbl_personalityIDValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_personalityIDValue2.TabIndex = 31;
            this.lbl_personalityIDValue2.Text = "0x00000000";
            this.lbl_personalityIDValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_FILEcheckFieldValue2
            // 
            this.lbl_FILEcheckFieldValue2.Location = new System.Drawing.Point(236, 66);
            this.lbl_FILEcheckFieldValue2.Name = "lbl_FILEcheckFieldValue2";
            this.lbl_FILEcheckFieldValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_FILEcheckFieldValue2.TabIndex = 30;
            this.lbl_FILEcheckFieldValue2.Text = "0x00000000";
            this.lbl_FILEcheckFieldValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_IMGcheckFieldValue2
            // 
            this.lbl_IMGcheckFieldValue2.Location = new System.Drawing.Point(236, 49);
            this.lbl_IMGcheckFieldValue2.Name = "lbl_IMGcheckFieldValue2";
            this.lbl_IMGcheckFieldValue2.Size = new System.Drawing.Size(118, 16);
            this.lbl_IMGcheckFieldValue2.TabIndex = 29;
            this.lbl_IMGcheckFieldValue2.Text = "0x00000000";
            this.lbl_IMGcheckFieldValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(112, 19);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(118, 16);
            this.label9.TabIndex = 28;
            this.label9.Text = "Instrument";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_ProdIDValue
            // 
            this.lbl_ProdIDValue.Location = new System.Drawing.Point(112, 315);
            this.lbl_ProdIDValue.Name = "lbl_ProdIDValue";
            this.lbl_ProdIDValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_ProdIDValue.TabIndex = 27;
            this.lbl_ProdIDValue.Text = "0000";
            this.lbl_ProdIDValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_CPUIDValue
            // 
            this.lbl_CPUIDValue.Location = new System.Drawing.Point(112, 297);
            this.lbl_CPUIDValue.Name = "lbl_CPUIDValue";
            this.lbl_CPUIDValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_CPUIDValue.TabIndex = 26;
            this.lbl_CPUIDValue.Text = "0000";
            this.lbl_CPUIDValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_PerIDValue
            // 
            this.lbl_PerIDValue.Location = new System.Drawing.Point(112, 277);
            this.lbl_PerIDValue.Name = "lbl_PerIDValue";
            this.lbl_PerIDValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_PerIDValue.TabIndex = 25;
            this.lbl_PerIDValue.Text = "0000";
            this.lbl_PerIDValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label23
            // 
            this.label23.Location = new System.Drawing.Point(6, 317);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(100, 16);
            this.label23.TabIndex = 24;
            this.label23.Text = "Product ID";
            // 
            // label22
            // 
            this.label22.Location = new System.Drawing.Point(6, 299);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(100, 16);
            this.label22.TabIndex = 23;
            this.label22.Text = "CPU ID";
            // 
            // label21
            // 
            this.label21.Location = new System.Drawing.Point(6, 281);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(100, 16);
            this.label21.TabIndex = 22;
            this.label21.Text = "Personality ID";
            // 
            // lbl_SerialNumberValue
            // 
            this.lbl_SerialNumberValue.Location = new System.Drawing.Point(112, 146);
            this.lbl_SerialNumberValue.Name = "lbl_SerialNumberValue";
            this.lbl_SerialNumberValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_SerialNumberValue.TabIndex = 21;
            this.lbl_SerialNumberValue.Text = "Not Available";
            this.lbl_SerialNumberValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_VersionValue
            // 
            this.lbl_VersionValue.Location = new System.Drawing.Point(112, 114);
            this.lbl_VersionValue.Name = "lbl_VersionValue";
            this.lbl_VersionValue.Size = new System.Drawing.Size(118, 32);
            this.lbl_VersionValue.TabIndex = 20;
            this.lbl_VersionValue.Text = "Not Available";
            this.lbl_VersionValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_ProdNameValue
            // 
            this.lbl_ProdNameValue.Location = new System.Drawing.Point(112, 82);
            this.lbl_ProdNameValue.Name = "lbl_ProdNameValue";
            this.lbl_ProdNameValue.Size = new System.Drawing.Size(118, 32);
            this.lbl_ProdNameValue.TabIndex = 19;
            this.lbl_ProdNameValue.Text = "Not Available";
            this.lbl_ProdNameValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_ItisApplicationValue
            // 
            this.lbl_ItisApplicationValue.Location = new System.Drawing.Point(112, 242);
            this.lbl_ItisApplicationValue.Name = "lbl_ItisApplicationValue";
            this.lbl_ItisApplicationValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_ItisApplicationValue.TabIndex = 18;
            this.lbl_ItisApplicationValue.Text = "0x00000000";
            this.lbl_ItisApplicationValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_EntryAddressValue
            // 
            this.lbl_EntryAddressValue.Location = new System.Drawing.Point(112, 226);
            this.lbl_EntryAddressValue.Name = "lbl_EntryAddressValue";
            this.lbl_EntryAddressValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_EntryAddressValue.TabIndex = 17;
            this.lbl_EntryAddressValue.Text = "0x00000000";
            this.lbl_EntryAddressValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_EndAddressValue
            // 
            this.lbl_EndAddressValue.Location = new System.Drawing.Point(112, 210);
            this.lbl_EndAddressValue.Name = "lbl_EndAddressValue";
            this.lbl_EndAddressValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_EndAddressValue.TabIndex = 16;
            this.lbl_EndAddressValue.Text = "0x00000000";
            this.lbl_EndAddressValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_LoadAddressValue
            // 
            this.lbl_LoadAddressValue.Location = new System.Drawing.Point(112, 194);
            this.lbl_LoadAddressValue.Name = "lbl_LoadAddressValue";
            this.lbl_LoadAddressValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_LoadAddressValue.TabIndex = 15;
            this.lbl_LoadAddressValue.Text = "0x00000000";
            this.lbl_LoadAddressValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_productIDValue
            // 
            this.lbl_productIDValue.Location = new System.Drawing.Point(112, 178);
            this.lbl_productIDValue.Name = "lbl_productIDValue";
            this.lbl_productIDValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_productIDValue.TabIndex = 14;
            this.lbl_productIDValue.Text = "0x00000000";
            this.lbl_productIDValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_personalityIDValue
            // 
            this.lbl_personalityIDValue.Location = new System.Drawing.Point(112, 162);
            this.lbl_personalityIDValue.Name = "lbl_personalityIDValue";
            this.lbl_personalityIDValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_personalityIDValue.TabIndex = 13;
            this.lbl_personalityIDValue.Text = "0x00000000";
            this.lbl_personalityIDValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_FILEcheckFieldValue
            // 
            this.lbl_FILEcheckFieldValue.Location = new System.Drawing.Point(112, 66);
            this.lbl_FILEcheckFieldValue.Name = "lbl_FILEcheckFieldValue";
            this.lbl_FILEcheckFieldValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_FILEcheckFieldValue.TabIndex = 12;
            this.lbl_FILEcheckFieldValue.Text = "0x00000000";
            this.lbl_FILEcheckFieldValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_IMGcheckFieldValue
            // 
            this.lbl_IMGcheckFieldValue.Location = new System.Drawing.Point(112, 49);
            this.lbl_IMGcheckFieldValue.Name = "lbl_IMGcheckFieldValue";
            this.lbl_IMGcheckFieldValue.Size = new System.Drawing.Size(118, 16);
            this.lbl_IMGcheckFieldValue.TabIndex = 11;
            this.lbl_IMGcheckFieldValue.Text = "0x00000000";
            this.lbl_IMGcheckFieldValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbl_ItisApplication
            // 
            this.lbl_ItisApplication.Location = new System.Drawing.Point(6, 242);
            this.lbl_ItisApplication.Name = "lbl_ItisApplication";
            this.lbl_ItisApplication.Size = new System.Drawing.Size(100, 16);
            this.lbl_ItisApplication.TabIndex = 10;
            this.lbl_ItisApplication.Text = "ItisApplication";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 226);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 16);
            this.label2.TabIndex = 9;
            this.label2.Text = "EntryAddress";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(6, 210);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 16);
            this.label6.TabIndex = 8;
            this.label6.Text = "EndAddress";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(6, 194);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 16);
            this.label7.TabIndex = 7;
            this.label7.Text = "LoadAddress";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(6, 178);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(100, 16);
            this.label8.TabIndex = 6;
            this.label8.Text = "productID";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(6, 162);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 16);
            this.label3.TabIndex = 5;
            this.label3.Text = "personalityID";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(6, 146);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 16);
            this.label4.TabIndex = 4;
            this.label4.Text = "SerialNumber";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(6, 114);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 32);
            this.label5.TabIndex = 3;
            this.label5.Text = "Version";
            // 
            // ProdName
            // 
            this.ProdName.Location = new System.Drawing.Point(6, 82);
            this.ProdName.Name = "ProdName";
            this.ProdName.Size = new System.Drawing.Size(100, 32);
            this.ProdName.TabIndex = 2;
            this.ProdName.Text = "ProdName";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "FILEcheckField";
            // 
            // lbl_IMGcheckField
            // 
            this.lbl_IMGcheckField.Location = new System.Drawing.Point(6, 49);
            this.lbl_IMGcheckField.Name = "lbl_IMGcheckField";
            this.lbl_IMGcheckField.Size = new System.Drawing.Size(100, 16);
            this.lbl_IMGcheckField.TabIndex = 0;
            this.lbl_IMGcheckField.Text = "IMGcheckField";
            // 
            // lv_Instruments
            // 
            this.lv_Instruments.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.lv_Instruments.FullRowSelect = true;
            this.lv_Instruments.Location = new System.Drawing.Point(12, 12);
            this.lv_Instruments.Name = "lv_Instruments";
            this.lv_Instruments.Size = new System.Drawing.Size(533, 150);
            this.lv_Instruments.TabIndex = 1;
            this.lv_Instruments.UseCompatibleStateImageBehavior = false;
            this.lv_Instruments.View = System.Windows.Forms.View.Details;
            this.lv_Instruments.SelectedIndexChanged += new System.EventHandler(this.lv_Instruments_SelectedIndexChanged);
            this.lv_Instruments.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lv_Instruments_ItemSelectionChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Instrument ID";
            this.columnHeader1.Width = 120;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "IP Address";
            this.columnHeader2.Width = 87;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "MAC Address";
            this.columnHeader3.Width = 109;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Version";
            // 
            // lb_SFTFiles
            // 
            this.lb_SFTFiles.FormattingEnabled = true;
            this.lb_SFTFiles.Location = new System.Drawing.Point(12, 168);
            this.lb_SFTFiles.Name = "lb_SFTFiles";
            this.lb_SFTFiles.Size = new System.Drawing.Size(533, 160);
            this.lb_SFTFiles.TabIndex = 2;
            this.lb_SFTFiles.SelectedValueChanged += new System.EventHandler(this.lb_SFTFiles_SelectedValueChanged);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 334);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(533, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Add SFT File";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // HeaderInformationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(933, 371);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lb_SFTFiles);
            this.Controls.Add(this.lv_Instruments);
            this.Controls.Add(this.groupBox1);
            this.Name = "HeaderInformationForm";
            this.ShowIcon = false;
            this.Text = "HeaderInformationForm";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    }
}
