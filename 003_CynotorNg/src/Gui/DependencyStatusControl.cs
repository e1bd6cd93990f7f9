/*
 * Shows one large check or delete image that tells whether all dependencies are up. Older-style
 * dependency callbacks set IsV1Up through the IDependency interface. A one-second Windows Forms
 * timer combines that flag with the status of every newer dependency and picks the image. Becoming
 * visible starts the timer and subscribes this control once, keeping the returned subscription
 * handle; becoming hidden stops the timer, unsubscribes and forgets the handle.
 */
namespace Cynotor.Ng.Gui
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;
    using Cynotor.Ng.Dependency;

    using Cynotor.Ng.DependencyV2.Private;

    public class DependencyStatusControl : System.Windows.Forms.PictureBox, IDependency
    {
        /// <summary>
        /// Handle returned by Subscribe; null means not subscribed, which lets VisibleChanged
        /// subscribe or unsubscribe at most once per change.
        /// </summary>
        private object SystemReferenceV1Subscription;

        private readonly System.Windows.Forms.Timer Timer;
        private bool IsV1Up;

        #region IDependency Members

        void IDependency.IDependencyUp(object SystemReference, object ClientReference)
        {
            IsV1Up = true;
        }
        void IDependency.IDependencyDown(object SystemReference, object ClientReference)
        {
            IsV1Up = false;
        }

        #endregion

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The flag is copied once so a single tick works with one value throughout.
            bool V1Up = IsV1Up;
            lock (cynotor.ng.synchronization)
            {
                // With no older dependencies registered the older part counts as up, e.g. Count 0
                // with IsV1Up false still allows the check image.
                if (Dependency.Instance.Count == 0)
                    V1Up = true;
            }

            if (V1Up)
            {
                List<DependencyData> Statuses;
                lock (cynotor.ng.synchronization)
                {
                    // The statuses are copied under the lock so the loop below enumerates a
                    // snapshot after the lock is released.
                    Statuses = new List<DependencyData>(DependencyImplementation.Instance.GetStats);
                }
                // Any dependency that is down makes the result false and ends the loop; an empty
                // list leaves V1Up true.
                foreach (var stts in Statuses)
                {
                    V1Up &= stts.IsUp;
                    if (V1Up==false)
                        break;
                }
            }
    
            // If V1Up was already false before the loop, the newer statuses are not read at all
            // and the delete image shows.
            Image = V1Up ? Properties.Resource.check_big : Properties.Resource.delete3_big;
        }

        public DependencyStatusControl()
        {
            this.InitializeComponent();

            this.VisibleChanged += new EventHandler(DependencyStatusControl_VisibleChanged);

            // This is a Windows Forms timer, so Tick runs on the UI thread and can set Image
            // directly.
            Timer = new Timer();
            Timer.Interval = 1 * 1000;
            Timer.Tick += new EventHandler(Timer_Tick);
            // The control starts with the down image until the first tick and takes that image's
            // size, replacing the 32 by 32 set in InitializeComponent.
            Image = Properties.Resource.delete3_big;
            Width = Image.Width;
            Height = Image.Height;
            IsV1Up = false;
        }

        #region helper methodes

        void DependencyStatusControl_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.DesignMode)
            {
                if (this.Visible)
                {
                    if (!Timer.Enabled)
                        Timer.Start();

                    if (SystemReferenceV1Subscription == null)
                    {
                        lock( cynotor.ng.synchronization)
                        {
                            cynotor.ng.dependency.Subscribe( this, null, out SystemReferenceV1Subscription);
                        }
                    }
                }
                else
                {
                    if (Timer.Enabled)
                        Timer.Stop();

                    if (SystemReferenceV1Subscription != null)
                    {
                        lock( cynotor.ng.synchronization)
                        {
                            cynotor.ng.dependency.Unsubscribe( SystemReferenceV1Subscription);
                        }

                        SystemReferenceV1Subscription = null;
                    }
                }
            }
        }
        
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
            this.SuspendLayout();
            // 
            // DependencyStatusControl
            // 
            this.Name = "DependencyStatusControl";
            this.ResumeLayout(false);
            Width = 32;
            Height = 32;

        }
        #endregion

        #endregion
    }
}
