/*
 * A modal dialog that lets the user pick a controller major revision from a list of product IDs.
 * The constructor shows the display name of the first entry, sorts the list, binds each entry's
 * major revision to a drop-down list and preselects the index given by the caller. OK copies the
 * drop-down index into SelectedIndex and closes with DialogResult.OK, while Cancel closes through
 * the designer-set DialogResult.Cancel. The "always use latest" check box loads a shared
 * preference when the form loads and writes it back on every change.
 */
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using SELDALOR.Micro800.Globalization;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Windows.Forms;


namespace SELDALOR.Vsx
{
    public class ControllerRevisionSelector : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox cbControllerRevision;
        private System.Windows.Forms.Label lblControlllerName;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label majorRevLbl;
        private System.Windows.Forms.TableLayoutPanel selectRevisionLayout;
        private System.Windows.Forms.TableLayoutPanel buttonsLayout;
        private System.Windows.Forms.TableLayoutPanel topLayout;
        private System.Windows.Forms.Label LblCataLogID;
        private System.Windows.Forms.CheckBox cbAlwaysUseLatest;
        private System.Windows.Forms.Label lblSelRev;
        /// <summary>
        /// Index into the revision list after the constructor has sorted it; it is only assigned
        /// when OK is clicked.
        /// </summary>
        public int SelectedIndex { get; private set; }

        
        public ControllerRevisionSelector(List<CIPProductID> revisions, int defSelection)
        {
            InitializeComponent();
            InitializeControlText();

            // Read before sorting, so the name comes from the caller's original first entry; an
            // empty list throws here.
            lblControlllerName.Text = revisions[0].DisplayName;
            revisions.Sort((cipId1, cipId2) =>
                           {
                               // The arguments are passed second-then-first, which reverses the
                               // order MajorMinorRevision.Compare defines. List.Sort works in
                               // place, so the caller's list is reordered too, and SelectedIndex
                               // lines up with that reordered list.
                               return MajorMinorRevision.Compare(cipId2.Revision, cipId1.Revision);
                           });
            List<ushort> majorRevList = revisions.Select(id => id.Revision.MajorRev).ToList();
            this.cbControllerRevision.DataSource = majorRevList;
            // defSelection indexes the sorted list, so it must lie between zero and the list count
            // minus one.
            this.cbControllerRevision.SelectedIndex = defSelection;

            SetMinimumWidthForWin8();
        }

       

        void onOK(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.SelectedIndex = this.cbControllerRevision.SelectedIndex;
            this.Close();
        }

        private void InitializeControlText()
        {
            this.lblSelRev.Text = ShellAndIFRes.ShellAndIFControllerRevSelectCaption;
            this.LblCataLogID.Text = ShellAndIFRes.ShellAndIFCatalogID;
            this.majorRevLbl.Text = ShellAndIFRes.ShellAndIFMajorRevCaption;
            this.cbAlwaysUseLatest.Text = ShellAndIFRes.ShellAndIFUseLatestRevCaption;
            this.btnOK.Text = ShellAndIFRes.ShellAndIFOKCaption;
            this.btnCancel.Text = ShellAndIFRes.ShellAndIFCancelCaption;
            this.buttonHelp.Text = ShellAndIFRes.ShellAndIFHelpCaption;
        }

        private void OnHelpClicked(object sender, EventArgs e)
        {
            FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.DisplayF1HelpTopic("ControllerRevisionSelectorCtrl");
        }

        private void OnUseLatestChanged(object sender, EventArgs e)
        {
            // Each toggle is saved at once. Setting Checked in the Load handler raises this event
            // only if the value changes, and then it writes back the value that was just loaded.
            SELDALOR.ShellInterop.CCWPreferencesDataAccess.LatestFirmwareRevision = this.cbAlwaysUseLatest.Checked;            
        }

        private void ControllerRevisionSelector_Load(object sender, EventArgs e)
        {
            this.cbAlwaysUseLatest.Checked = SELDALOR.ShellInterop.CCWPreferencesDataAccess.LatestFirmwareRevision;
        }

        private void SetMinimumWidthForWin8()
        {
            var cultureId = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

            // Only applies to the 2052 and 1036 locales.
            if (cultureId == 2052 || cultureId == 1036)
            {
                // Modify the minimum width if the OS is Win 8 or later
                Version osVer = Environment.OSVersion.Version;
                Version win8Ver = new Version("6.2");

                // Version 6.2 or later passes, for example 10.0; 6.1 does not.
                if (osVer.CompareTo(win8Ver) >= 0)
                {
                    this.MinimumSize = new Size(360, 38);
                    // AutoSize is switched off so the fixed width that follows is not recalculated
                    // by the layout.
                    this.topLayout.AutoSize = false;
                    this.topLayout.Width = 340;
                }
            }
            
        }

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not from the finalizer
            // path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControllerRevisionSelector));
            this.cbControllerRevision = new System.Windows.Forms.ComboBox();
            this.selectRevisionLayout = new System.Windows.Forms.TableLayoutPanel();
            this.cbAlwaysUseLatest = new System.Windows.Forms.CheckBox();
            this.majorRevLbl = new System.Windows.Forms.Label();
            this.LblCataLogID = new System.Windows.Forms.Label();
            this.lblControlllerName = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.buttonsLayout = new System.Windows.Forms.TableLayoutPanel();
            this.topLayout = new System.Windows.Forms.TableLayoutPanel();
            this.lblSelRev = new System.Windows.Forms.Label();
            this.selectRevisionLayout.SuspendLayout();
            this.buttonsLayout.SuspendLayout();
            this.topLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbControllerRevision
            // 
            resources.ApplyResources(this.cbControllerRevision, "cbControllerRevision");
            this.cbControllerRevision.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbControllerRevision.FormattingEnabled = true;
            this.cbControllerRevision.Name = "cbControllerRevision";
            // 
            // selectRevisionLayout
            // 
            resources.ApplyResources(this.selectRevisionLayout, "selectRevisionLayout");
            this.selectRevisionLayout.Controls.Add(this.cbAlwaysUseLatest, 0, 3);
            this.selectRevisionLayout.Controls.Add(this.majorRevLbl, 0, 2);
            this.selectRevisionLayout.Controls.Add(this.LblCataLogID, 0, 1);
            this.selectRevisionLayout.Controls.Add(this.cbControllerRevision, 2, 2);
            this.selectRevisionLayout.Controls.Add(this.lblControlllerName, 2, 1);
            this.selectRevisionLayout.Name = "selectRevisionLayout";
            // 
            // cbAlwaysUseLatest
            // 
            resources.ApplyResources(this.cbAlwaysUseLatest, "cbAlwaysUseLatest");
            this.selectRevisionLayout.SetColumnSpan(this.cbAlwaysUseLatest, 3);
            this.cbAlwaysUseLatest.Name = "cbAlwaysUseLatest";
            this.cbAlwaysUseLatest.UseVisualStyleBackColor = true;
            this.cbAlwaysUseLatest.CheckedChanged += new System.EventHandler(this.OnUseLatestChanged);
            // 
            // majorRevLbl
            // 
            resources.ApplyResources(this.majorRevLbl, "majorRevLbl");
            this.majorRevLbl.Name = "majorRevLbl";
            // 
            // LblCataLogID
            // 
            resources.ApplyResources(this.LblCataLogID, "LblCataLogID");
            this.LblCataLogID.Name = "LblCataLogID";
            // 
            // lblControlllerName
            // 
            resources.ApplyResources(this.lblControlllerName, "lblControlllerName");
            this.lblControlllerName.Name = "lblControlllerName";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.onOK);
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.OnHelpClicked);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // buttonsLayout
            // 
            resources.ApplyResources(this.buttonsLayout, "buttonsLayout");
            this.buttonsLayout.Controls.Add(this.buttonHelp, 4, 0);
            this.buttonsLayout.Controls.Add(this.btnCancel, 2, 0);
            this.buttonsLayout.Controls.Add(this.btnOK, 0, 0);
            this.buttonsLayout.Name = "buttonsLayout";
            // 
            // topLayout
            // 
            resources.ApplyResources(this.topLayout, "topLayout");
            this.topLayout.Controls.Add(this.buttonsLayout, 0, 2);
            this.topLayout.Controls.Add(this.lblSelRev, 0, 0);
            this.topLayout.Controls.Add(this.selectRevisionLayout, 0, 1);
            this.topLayout.Name = "topLayout";
            // 
            // lblSelRev
            // 
            resources.ApplyResources(this.lblSelRev, "lblSelRev");
            this.lblSelRev.Name = "lblSelRev";
            // 
            // ControllerRevisionSelector
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.topLayout);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ControllerRevisionSelector";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.ControllerRevisionSelector_Load);
            this.selectRevisionLayout.ResumeLayout(false);
            this.selectRevisionLayout.PerformLayout();
            this.buttonsLayout.ResumeLayout(false);
            this.topLayout.ResumeLayout(false);
            this.topLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
