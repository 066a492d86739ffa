/*
 * Base for the library's commands. Each subclass decides readiness in its ncPod_ConditionsChanged
 * handler, which runs at construction and on every ncPod.ConditionsChanged, and reports the result
 * through SetIsReady, which raises IsReadyChanged. run calls doRun only when the command is ready.
 * runAndThen chains code onto a run by waiting for the command to report ready again, while the
 * global run-and-then flag holds other commands not ready. The static event keeps a reference to
 * each command until DetachFromNcPod removes it.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
    [TypeConverterAttribute(typeof(CommandConverter))]
    public abstract class Command : INotifyPropertyChanged
    {
        private bool applicationEnabled;
        private bool isPartOfRunAndThen;
        private bool isReady;

        /// <summary>
        /// The handler is called once right after subscribing, so readiness reflects current
        /// conditions from the start, before any subclass constructor body runs.
        /// </summary>
        public Command()
        {
            applicationEnabled = true;
            IsPartOfRunAndThen = false;
            isReady = false;
            ncPod.ConditionsChanged += new EventHandler(ncPod_ConditionsChanged);
            ncPod_ConditionsChanged(null, new EventArgs());
        }

        protected abstract void doRun();

        public virtual bool GetParameters()
        {
            return true;
        }

        [Browsable(false)]
        public virtual bool ApplicationEnabled
        {
            get
            {
                return applicationEnabled;
            }
            set
            {
                applicationEnabled = value;
                // Readiness is recomputed here only while connected to the motion controller;
                // otherwise the new value takes effect at the next ConditionsChanged.
                if (ncPod.IsConnectedToMotionController) ncPod_ConditionsChanged(null, new EventArgs());
            }
        }

        [Browsable(false)]
        public bool IsDone
        {
            // runAndThen treats the first ready report after run as completion.
            get
            {
                return IsReady;
            }
        }

        [Browsable(false)]
        public bool IsPartOfRunAndThen
        {
            get
            {
                return isPartOfRunAndThen;
            }
            set
            {
                isPartOfRunAndThen = value;
                // Recomputing at once lets a command marked as part of a sequence become ready
                // while the run-and-then flag is set.
                ncPod_ConditionsChanged(null, new EventArgs());
            }
        }

        [Browsable(false)]
        public bool IsReady
        {
            get
            {
                return isReady;
            }
        }

        protected abstract void ncPod_ConditionsChanged(object sender, EventArgs e);

        [Browsable(false)]
        public virtual bool IsMomentary
        {
            get
            {
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void run()
        {
            // This reads the readiness stored by the last SetIsReady, not a fresh evaluation; a
            // command that is not ready throws and doRun is not called.
            if (IsReady)
            {
                ncPod.Log.context(
                    Text + " run",
                    delegate()
                    {
                        doRun();
                    }
                );
            }
            else
            {
                throw new InvalidOperationException("Command not ready");
            }
        }

        public void runAndThen(SimpleDelegate code)
        {
            bool wasRunAndThenActive = TormeNix.ncPod.ncPod.IsRunAndThenActive;
            TormeNix.ncPod.ncPod.IsRunAndThenActive = true;
            bool codeHasBeenExecuted = false;
            EventHandler handler = null;
            // The handler runs the code at most once. It removes itself when the code runs, or
            // when the flag has been cleared elsewhere (ResetHostState does this), in which case
            // the code is dropped. While the flag is set, only a command with IsPartOfRunAndThen
            // or IsEmergencyStop can report ready.
            handler = new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    if (!TormeNix.ncPod.ncPod.IsRunAndThenActive)
                    {
                        codeHasBeenExecuted = true;
                        IsReadyChanged -= handler;
                        return;
                    }
                    if (!codeHasBeenExecuted && IsDone)
                    {
                        codeHasBeenExecuted = true;
                        IsReadyChanged -= handler;
                        // The previous state is restored before the code runs, so nested sequences
                        // unwind in order and a sequence that the code starts stays active.
                        TormeNix.ncPod.ncPod.IsRunAndThenActive = wasRunAndThenActive;
                        code();
                    }
                }
            );
            // Subscribing before run matters because doRun can call ncPod.sendCommand, which
            // refreshes status synchronously, so the ready report can arrive inside run itself.
            IsReadyChanged += handler;
            // If the command is not ready or its run fails, the previous state is restored and
            // the code is dropped.
            try
            {
                run();
            }
            catch
            {
                IsReadyChanged -= handler;
                TormeNix.ncPod.ncPod.IsRunAndThenActive = wasRunAndThenActive;
                throw;
            }
        }

        public virtual void stop()
        {
            // No readiness check is made here; doStop does nothing unless overridden.
            ncPod.Log.context(Text + " stop", delegate() { doStop(); });
        }

        [Browsable(false)]
        public virtual string Text
        {
            get
            {
                return GetType().Name;
            }
        }

        public event EventHandler IsReadyChanged;

        public override string ToString()
        {
            return GetType().Name;
        }

        internal virtual void DetachFromNcPod()
        {
            // Removal works with a new delegate because delegates with the same target and method
            // compare equal.
            TormeNix.ncPod.ncPod.ConditionsChanged -= new EventHandler(ncPod_ConditionsChanged);
        }

        protected virtual void doStop()
        {
        }

        protected virtual bool IsEmergencyStop
        {
            get
            {
                return false;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetIsReady(bool setIsReady)
        {
            // Worked case: SetIsReady(true) while ncPod.IsRunAndThenActive is true gives false for
            // an ordinary command, but true for one with IsPartOfRunAndThen set or IsEmergencyStop
            // overridden; with the flag clear, the argument passes through unchanged.
            isReady = setIsReady && (!TormeNix.ncPod.ncPod.IsRunAndThenActive || this.IsPartOfRunAndThen || this.IsEmergencyStop);
            // Raised on every call, even when the value is unchanged, so runAndThen handlers see
            // each recomputation.
            if (IsReadyChanged != null) IsReadyChanged(this, new EventArgs());
        }
    }
}
