/*
 * Shows a window listing each instance being stopped, with a status column that follows IStopping
 * callbacks. A stop begin adds a row, checks and completion rewrite that row's status, and the
 * final done callback appends a closing row. Rows are keyed by instance name plus hash, so a row
 * must be added before it can be updated. Callbacks may arrive on any thread and are posted to the
 * UI thread in call order, without waiting. Close, Dispose and the form events only add trace
 * output around the base behaviour.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cynotor.Ng.Stoppable.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng {
    public class StoppingForm : Form, IStopping {
        /// <summary>
        /// The list view must exist before any stop callback reaches AddToList or UpdateList.
        /// </summary>
        public StoppingForm() {
            InitializeComponent();

            this.FormClosing += StoppingForm_FormClosing;
            this.FormClosed += StoppingForm_FormClosed;
            this.Disposed += StoppingForm_Disposed;
        }

        private void StoppingForm_Disposed(object sender, EventArgs e) {
            System.Diagnostics.Trace.WriteLine($"StoppingForm disposed");
        }


        private void StoppingForm_FormClosed(object sender, FormClosedEventArgs e) {
            System.Diagnostics.Trace.WriteLine($"StoppingForm closed");
        }

        private void StoppingForm_FormClosing(object sender, FormClosingEventArgs e) {
            System.Diagnostics.Trace.WriteLine($"StoppingForm closing");
        }

        /// <summary>
        /// Declared with new, so this tracing version runs only when called through a StoppingForm
        /// reference. Calls through Form or IDisposable go straight to the base method.
        /// </summary>
        public new void Dispose() {
            System.Diagnostics.Trace.WriteLine($"StoppingForm dispose");
            base.Dispose();
        }


        public new void Close() {
            System.Diagnostics.Trace.WriteLine($"StoppingForm close");
            base.Close();
        }

        /// <summary>
        /// BeginInvoke re-enters this method on the UI thread and returns at once. The row key is
        /// the name followed by the hash, for example "Worker" and 12 give "Worker12".
        /// </summary>
        private void AddToList(string toAdd, string initialString, int hash) {
            if (this.InvokeRequired) {
                System.Diagnostics.Trace.WriteLine($"AddToList: {toAdd} / {initialString}");
                this.BeginInvoke(new Action<string, string,int>(AddToList), new object[] { toAdd, initialString,hash });
            } else {
                System.Diagnostics.Trace.WriteLine($"AddToList(Invoked): {toAdd} / {initialString}");
                var item = listViewStop.Items.Add(toAdd);
                item.Name = toAdd + hash.ToString();
                item.SubItems.Add(initialString);
            }
        }

        /// <summary>
        /// If no row has the key, or two rows share it, the status is left unchanged. Unchanged
        /// text is not rewritten either.
        /// </summary>
        private void UpdateList(string entry, string status, int hash) {
            if (this.InvokeRequired) {
                System.Diagnostics.Trace.WriteLine($"UpdateList: {entry} / {status}");
                this.BeginInvoke(new Action<string, string,int>(UpdateList), new object[] { entry, status, hash });
            } else {
                System.Diagnostics.Trace.WriteLine($"UpdateList(Invoked): {entry} / {status}");
                // The second argument is false, so only item keys are matched, not sub-item text.
                var items = listViewStop.Items.Find(entry+hash.ToString(), false);
                if (items.Length == 1 && items[0].SubItems[1].Text!=status) {
                    items[0].SubItems[1].Text = status;
                }
            }
        }

        void IStopping.IStopping_StopBegin(object systemReferenceStop, object clientReference, string instanceName, int hash) {
            AddToList(instanceName, "Stopping", hash);
        }

        public void IStopping_StopChecked(object systemReferenceStop, object clientReference, string instanceName, string status, int hash) {
            UpdateList(instanceName, status, hash);
        }


        void IStopping.IStopping_StopComplete(object systemReferenceStop, object clientReference, string instanceName, int hash) {
            UpdateList(instanceName, "Stop completed", hash);
        }

        void IStopping.IStopping_Done(object systemReferenceStop, object clientReference) {
            // The hash is 0 and the status is empty, so this row is never updated by UpdateList.
            AddToList("Stop procedure completed", "", 0);
        }

        protected override void Dispose(bool disposing) {
            System.Diagnostics.Trace.WriteLine($"StoppingForm dispose({disposing})");
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.listViewStop = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listViewStop
            // 
            this.listViewStop.AutoArrange = false;
            this.listViewStop.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewStop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewStop.GridLines = true;
            this.listViewStop.Location = new System.Drawing.Point(0, 0);
            this.listViewStop.MultiSelect = false;
            this.listViewStop.Name = "listViewStop";
            this.listViewStop.Size = new System.Drawing.Size(535, 414);
            this.listViewStop.TabIndex = 0;
            this.listViewStop.UseCompatibleStateImageBehavior = false;
            this.listViewStop.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Instance name";
            this.columnHeader1.Width = 260;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Status";
            this.columnHeader2.Width = 260;
            // 
            // StoppingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 414);
            this.ControlBox = false;
            this.Controls.Add(this.listViewStop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "StoppingForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Stopping framework";
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewStop;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;

    }
}
