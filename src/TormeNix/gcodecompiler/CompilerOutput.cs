/*
 * Defines a family of result records: an abstract base exposing only a Type tag, and one subclass
 * for each of the eleven CompilerOutputEnum members. Each subclass returns a fixed tag, so a
 * consumer can switch on Type and cast to the matching class to read its fields. The fields are
 * internal and writable. Delay, Output, SpindleSpeed and Wait records take their data through a
 * constructor. The others start with default values, such as null arrays, false or zero, until the
 * creator assigns their fields.
 */
using System;

namespace TormeNix.gcodecompiler {
    enum CompilerOutputEnum {
        Delay,
        Flood,
        InitPosition,
        Mist,
        Nop,
        Output,
        Position,
        ProbePosition,
        Spindle,
        SpindleSpeed,
        Wait,
    }

    abstract class CompilerOutput {
        /// <summary>
        /// Every subclass returns a constant, so an object's tag never changes during its life.
        /// </summary>
        internal abstract CompilerOutputEnum Type { get; }
    }

    class CompilerNopOutput : CompilerOutput {
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.Nop; }
        }
    }

    class CompilerDelayOutput : CompilerOutput {
        /// <summary>
        /// Stored as given with no range check, so zero or negative delays pass through unchanged.
        /// </summary>
        internal double delayInSeconds;
        internal CompilerDelayOutput(double setDelayInSeconds) {
            delayInSeconds = setDelayInSeconds;
        }
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.Delay; }
        }
    }

    class CompilerOutputOutput : CompilerOutput {
        internal short outputNumber;
        internal bool outputState;
        internal CompilerOutputOutput(short setOutputNumber, bool setOutputState) {
            outputNumber = setOutputNumber;
            outputState = setOutputState;
        }
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.Output; }
        }
    }

    class CompilerInitPositionOutput : CompilerOutput {
        /// <summary>
        /// No constructor fills this array, so it stays null until the creator assigns it; readers
        /// must allow for null.
        /// </summary>
        internal double [] positions;
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.InitPosition; }
        }
    }

    class CompilerProbePositionOutput : CompilerOutput {
        /// <summary>
        /// Zero until assigned, because no constructor sets it; positions likewise starts null.
        /// </summary>
        internal int velocity;
        internal double[] positions;
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.ProbePosition; }
        }
    }

    class CompilerPositionOutput : CompilerOutput {
        internal double[] positions;
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.Position; }
        }
    }

    class CompilerSpindleOutput : CompilerOutput {
        /// <summary>
        /// No constructor sets this flag, so a fresh instance reads false; the same holds for the
        /// Mist and Flood records.
        /// </summary>
        internal bool onOff;
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.Spindle; }
        }
    }

    class CompilerSpindleSpeedOutput : CompilerOutput {
        internal double speedInRpm;
        internal CompilerSpindleSpeedOutput(double setSpeedInRpm) {
            speedInRpm = setSpeedInRpm;
        }
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.SpindleSpeed; }
        }
    }

    class CompilerMistOutput : CompilerOutput {
        internal bool onOff;
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.Mist; }
        }
    }

    class CompilerFloodOutput : CompilerOutput {
        internal bool onOff;
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.Flood; }
        }
    }

    class CompilerWaitOutput : CompilerOutput {
        /// <summary>
        /// Kept exactly as passed in; no check ties it to any range.
        /// </summary>
        internal short statusNumber;
        internal CompilerWaitOutput(short setStatusNumber) {
            statusNumber = setStatusNumber;
        }
        internal override CompilerOutputEnum Type {
            get { return CompilerOutputEnum.Wait; }
        }
    }

}
