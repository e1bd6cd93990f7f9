namespace Cynotor.Ng.Gui
{
    partial class TraceInfoControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (cynotor.ng.synchronization)
                {
                    Cynotor.Ng.LogTrace.Trace.TracingChanged -= new System.EventHandler<Cynotor.Ng.LogTrace.TraceChangedEventArgs>(Trace_TracingChanged);
                    cynotor.ng.logtrace.TraceStatusChanged -= new System.EventHandler<Cynotor.Ng.LogTrace.CLogTrace.TraceStatusChangedEventArgs>(TraceStatusChanged);
                }
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabTraceFramework = new System.Windows.Forms.TabPage();
            this.traceFrameworkControl = new Cynotor.Ng.Gui.TraceFrameworkControl();
            this.tabTraceApplication = new System.Windows.Forms.TabPage();
            this.traceApplicationControl = new Cynotor.Ng.Gui.TraceApplicationControl();
            this.tabFrameworkExtensions = new System.Windows.Forms.TabPage();
            this.traceFrameworkUtilititiesControl = new Cynotor.Ng.gui.TraceFrameworkUtilititiesControl();
            this.tabMisc = new System.Windows.Forms.TabPage();
            this.traceDetailsList1 = new Cynotor.Ng.Gui.TraceDetailsList();
            this.btnTraceMessageCache = new System.Windows.Forms.Button();
            this.ckFrameworkTrace = new System.Windows.Forms.CheckBox();
            this.ckApplicationTrace = new System.Windows.Forms.CheckBox();
            this.ckGlobalTrace = new System.Windows.Forms.CheckBox();
            this.btnTrace = new System.Windows.Forms.Button();
            this.btnLog = new System.Windows.Forms.Button();
            this.ckFrameworkUtilitiesTrace = new System.Windows.Forms.CheckBox();
            this.tabControl1.SuspendLayout();
            this.tabTraceFramework.SuspendLayout();
            this.tabTraceApplication.SuspendLayout();
            this.tabFrameworkExtensions.SuspendLayout();
            this.tabMisc.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabTraceFramework);
            this.tabControl1.Controls.Add(this.tabTraceApplication);
            this.tabControl1.Controls.Add(this.tabFrameworkExtensions);
            this.tabControl1.Controls.Add(this.tabMisc);
            this.tabControl1.Location = new System.Drawing.Point(3, 27);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(734, 274);
            this.tabControl1.TabIndex = 0;
            // 
            // tabTraceFramework
            // 
            this.tabTraceFramework.Controls.Add(this.traceFrameworkControl);
            this.tabTraceFramework.Location = new System.Drawing.Point(4, 22);
            this.tabTraceFramework.Name = "tabTraceFramework";
            this.tabTraceFramework.Padding = new System.Windows.Forms.Padding(3);
            this.tabTraceFramework.Size = new System.Drawing.Size(726, 248);
            this.tabTraceFramework.TabIndex = 0;
            this.tabTraceFramework.Text = "Framework";
            this.tabTraceFramework.UseVisualStyleBackColor = true;
            // 
            // traceFrameworkControl
            // 
            this.traceFrameworkControl.AutoSize = true;
            this.traceFrameworkControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.traceFrameworkControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.traceFrameworkControl.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.traceFrameworkControl.Location = new System.Drawing.Point(3, 3);
            this.traceFrameworkControl.Margin = new System.Windows.Forms.Padding(5);
            this.traceFrameworkControl.Name = "traceFrameworkControl";
            this.traceFrameworkControl.Size = new System.Drawing.Size(720, 242);
            this.traceFrameworkControl.TabIndex = 0;
            // 
            // tabTraceApplication
            // 
            this.tabTraceApplication.Controls.Add(this.traceApplicationControl);
            this.tabTraceApplication.Location = new System.Drawing.Point(4, 22);
            this.tabTraceApplication.Name = "tabTraceApplication";
            this.tabTraceApplication.Padding = new System.Windows.Forms.Padding(3);
            this.tabTraceApplication.Size = new System.Drawing.Size(726, 248);
            this.tabTraceApplication.TabIndex = 1;
            this.tabTraceApplication.Text = "Application";
            this.tabTraceApplication.UseVisualStyleBackColor = true;
            // 
            // traceApplicationControl
            // 
            this.traceApplicationControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.traceApplicationControl.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.traceApplicationControl.Location = new System.Drawing.Point(3, 3);
            this.traceApplicationControl.Name = "traceApplicationControl";
            this.traceApplicationControl.Size = new System.Drawing.Size(720, 242);
            this.traceApplicationControl.TabIndex = 0;
            // 
            // tabFrameworkExtensions
            // 
            this.tabFrameworkExtensions.Controls.Add(this.traceFrameworkUtilititiesControl);
            this.tabFrameworkExtensions.Location = new System.Drawing.Point(4, 22);
            this.tabFrameworkExtensions.Name = "tabFrameworkExtensions";
            this.tabFrameworkExtensions.Size = new System.Drawing.Size(726, 248);
            this.tabFrameworkExtensions.TabIndex = 3;
            this.tabFrameworkExtensions.Text = "Utilities Framework";
            this.tabFrameworkExtensions.UseVisualStyleBackColor = true;
            // 
            // traceFrameworkUtilititiesControl
            // 
            this.traceFrameworkUtilititiesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.traceFrameworkUtilititiesControl.Location = new System.Drawing.Point(0, 0);
            this.traceFrameworkUtilititiesControl.Name = "traceFrameworkUtilititiesControl";
            this.traceFrameworkUtilititiesControl.Size = new System.Drawing.Size(726, 248);
            this.traceFrameworkUtilititiesControl.TabIndex = 0;
            // 
            // tabMisc
            // 
            this.tabMisc.Controls.Add(this.traceDetailsList1);
            this.tabMisc.Controls.Add(this.btnTraceMessageCache);
            this.tabMisc.Location = new System.Drawing.Point(4, 22);
            this.tabMisc.Name = "tabMisc";
            this.tabMisc.Size = new System.Drawing.Size(726, 248);
            this.tabMisc.TabIndex = 2;
            this.tabMisc.Text = "Misc";
            this.tabMisc.UseVisualStyleBackColor = true;
            // 
            // traceDetailsList1
            // 
            this.traceDetailsList1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.traceDetailsList1.FullRowSelect = true;
            this.traceDetailsList1.Location = new System.Drawing.Point(4, 33);
            this.traceDetailsList1.Name = "traceDetailsList1";
            this.traceDetailsList1.Size = new System.Drawing.Size(719, 212);
            this.traceDetailsList1.TabIndex = 1;
            this.traceDetailsList1.UseCompatibleStateImageBehavior = false;
            this.traceDetailsList1.View = System.Windows.Forms.View.Details;
            this.traceDetailsList1.VirtualMode = true;
            // 
            // btnTraceMessageCache
            // 
            this.btnTraceMessageCache.Location = new System.Drawing.Point(3, 3);
            this.btnTraceMessageCache.Name = "btnTraceMessageCache";
            this.btnTraceMessageCache.Size = new System.Drawing.Size(236, 23);
            this.btnTraceMessageCache.TabIndex = 0;
            this.btnTraceMessageCache.Text = "Trace MessageCache";
            this.btnTraceMessageCache.UseVisualStyleBackColor = true;
            this.btnTraceMessageCache.Click += new System.EventHandler(this.btnTraceMessageCache_Click);
            // 
            // ckFrameworkTrace
            // 
            this.ckFrameworkTrace.AutoSize = true;
            this.ckFrameworkTrace.Location = new System.Drawing.Point(65, 3);
            this.ckFrameworkTrace.Name = "ckFrameworkTrace";
            this.ckFrameworkTrace.Size = new System.Drawing.Size(97, 17);
            this.ckFrameworkTrace.TabIndex = 1;
            this.ckFrameworkTrace.Text = "NG Framework";
            this.ckFrameworkTrace.UseVisualStyleBackColor = true;
            this.ckFrameworkTrace.CheckedChanged += new System.EventHandler(this.ckFrameworkTrace_CheckedChanged);
            // 
            // ckApplicationTrace
            // 
            this.ckApplicationTrace.AutoSize = true;
            this.ckApplicationTrace.Location = new System.Drawing.Point(168, 3);
            this.ckApplicationTrace.Name = "ckApplicationTrace";
            this.ckApplicationTrace.Size = new System.Drawing.Size(78, 17);
            this.ckApplicationTrace.TabIndex = 2;
            this.ckApplicationTrace.Text = "Application";
            this.ckApplicationTrace.UseVisualStyleBackColor = true;
            this.ckApplicationTrace.CheckedChanged += new System.EventHandler(this.ckApplicationTrace_CheckedChanged);
            // 
            // ckGlobalTrace
            // 
            this.ckGlobalTrace.AutoSize = true;
            this.ckGlobalTrace.Location = new System.Drawing.Point(3, 3);
            this.ckGlobalTrace.Name = "ckGlobalTrace";
            this.ckGlobalTrace.Size = new System.Drawing.Size(56, 17);
            this.ckGlobalTrace.TabIndex = 3;
            this.ckGlobalTrace.Text = "Global";
            this.ckGlobalTrace.UseVisualStyleBackColor = true;
            this.ckGlobalTrace.CheckedChanged += new System.EventHandler(this.ckGlobalTrace_CheckedChanged);
            // 
            // btnTrace
            // 
            this.btnTrace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTrace.Location = new System.Drawing.Point(580, 3);
            this.btnTrace.Name = "btnTrace";
            this.btnTrace.Size = new System.Drawing.Size(75, 23);
            this.btnTrace.TabIndex = 4;
            this.btnTrace.Text = "Trace";
            this.btnTrace.UseVisualStyleBackColor = true;
            this.btnTrace.Click += new System.EventHandler(this.btnTrace_Click);
            // 
            // btnLog
            // 
            this.btnLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLog.Location = new System.Drawing.Point(662, 3);
            this.btnLog.Name = "btnLog";
            this.btnLog.Size = new System.Drawing.Size(75, 23);
            this.btnLog.TabIndex = 5;
            this.btnLog.Text = "Log";
            this.btnLog.UseVisualStyleBackColor = true;
            this.btnLog.Click += new System.EventHandler(this.btnLog_Click);
            // 
            // ckFrameworkUtilitiesTrace
            // 
            this.ckFrameworkUtilitiesTrace.AutoSize = true;
            this.ckFrameworkUtilitiesTrace.Location = new System.Drawing.Point(252, 3);
            this.ckFrameworkUtilitiesTrace.Name = "ckFrameworkUtilitiesTrace";
            this.ckFrameworkUtilitiesTrace.Size = new System.Drawing.Size(111, 17);
            this.ckFrameworkUtilitiesTrace.TabIndex = 6;
            this.ckFrameworkUtilitiesTrace.Text = "Utilities framework";
            this.ckFrameworkUtilitiesTrace.UseVisualStyleBackColor = true;
            this.ckFrameworkUtilitiesTrace.CheckedChanged += new System.EventHandler(this.ckFrameworkExtensionsTrace_CheckedChanged);
            // 
            // TraceInfoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ckFrameworkUtilitiesTrace);
            this.Controls.Add(this.btnLog);
            this.Controls.Add(this.btnTrace);
            this.Controls.Add(this.ckGlobalTrace);
            this.Controls.Add(this.ckApplicationTrace);
            this.Controls.Add(this.ckFrameworkTrace);
            this.Controls.Add(this.tabControl1);
            this.Name = "TraceInfoControl";
            this.Size = new System.Drawing.Size(740, 304);
            this.tabControl1.ResumeLayout(false);
            this.tabTraceFramework.ResumeLayout(false);
            this.tabTraceFramework.PerformLayout();
            this.tabTraceApplication.ResumeLayout(false);
            this.tabFrameworkExtensions.ResumeLayout(false);
            this.tabMisc.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabTraceFramework;
        private System.Windows.Forms.TabPage tabTraceApplication;
        private System.Windows.Forms.TabPage tabMisc;
        private TraceFrameworkControl traceFrameworkControl;
        private System.Windows.Forms.CheckBox ckFrameworkTrace;
        private System.Windows.Forms.CheckBox ckApplicationTrace;
        private TraceApplicationControl traceApplicationControl;
        private System.Windows.Forms.CheckBox ckGlobalTrace;
        private System.Windows.Forms.Button btnTraceMessageCache;
        private TraceDetailsList traceDetailsList1;
        private System.Windows.Forms.Button btnTrace;
        private System.Windows.Forms.Button btnLog;
        private System.Windows.Forms.CheckBox ckFrameworkUtilitiesTrace;
        private System.Windows.Forms.TabPage tabFrameworkExtensions;
        private Cynotor.Ng.gui.TraceFrameworkUtilititiesControl traceFrameworkUtilititiesControl;
    }
}
