namespace ZenriVel.Tray.Shows
{
    #region Using Directives

    using System;
    using System.Diagnostics;

    using CommunityToolkit.Mvvm.ComponentModel;

    #endregion

    /// <summary>
    ///     Defines the <see cref="Trigger" />
    /// </summary>
    [DebuggerDisplay("{Network}:{UnitId}, Input {InputNumber}")]
    public sealed class Trigger : ObservableObject, IEquatable<Trigger>
    {
        #region Fields

        /// <summary>
        ///     Defines the name
        /// </summary>
        private string name;

        /// <summary>
        ///     Defines the network
        /// </summary>
        private byte network;

        /// <summary>
        ///     Defines the unitId
        /// </summary>
        private byte unitId;

        /// <summary>
        ///     Defines the inputNumber
        /// </summary>
        private short inputNumber;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Trigger" /> class.
        /// </summary>
        public Trigger()
        {
            // Network keeps its default of 0. The empty name makes Name fall back to the name
            // generated from Network, UnitId and InputNumber.
            this.name = string.Empty;
            this.unitId = 1;
            this.inputNumber = 1;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Trigger" /> class.
        /// </summary>
        /// <param name="other">The other<see cref="ZenriVel.DotNetShared.Shows.Trigger" /></param>
        public Trigger(ZenriVel.DotNetShared.Shows.Trigger other)
        {
            // The fields get the same defaults as in the parameterless constructor before values
            // are copied in through the setters.
            this.name = string.Empty;
            this.unitId = 1;
            this.inputNumber = 1;
            this.Name = other.Name;
            this.Network = other.Network;
            this.UnitId = other.UnitId;
            this.InputNumber = other.InputNumber;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Trigger" /> class.
        /// </summary>
        /// <param name="other">The other<see cref="Trigger" /></param>
        public Trigger(Trigger other)
        {
            this.name = string.Empty;
            this.unitId = 1;
            this.inputNumber = 1;
            // other.Name returns the generated name when other has none. The copy therefore stores
            // it as an explicit name that no longer follows later Network, UnitId or InputNumber
            // changes.
            this.Name = other.Name;
            this.Network = other.Network;
            this.UnitId = other.UnitId;
            this.InputNumber = other.InputNumber;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the InputNumber
        /// </summary>
        public short InputNumber
        {
            get => this.inputNumber;
            set
            {
                // Name depends on this value only while no explicit name is stored, so only then
                // is a Name change raised as well.
                if (this.SetProperty(
                        ref this.inputNumber,
                        value)
                    && string.IsNullOrEmpty(this.name))
                {
                    this.OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the Name
        /// </summary>
        public string Name
        {
            get
            {
                return !string.IsNullOrEmpty(this.name)
                    ? this.name
                    : ZenriVel.DotNetShared.Shows.Trigger
                        .BuildDefaultTriggerName(
                            this.network,
                            this.unitId,
                            this.inputNumber);
            }

            set
            {
                // Storing an empty string or null makes Name follow Network, UnitId and
                // InputNumber again.
                this.SetProperty(
                    ref this.name,
                    value);
            }
        }

        /// <summary>
        ///     Gets or sets the Network
        /// </summary>
        public byte Network
        {
            get => this.network;
            set
            {
                if (this.SetProperty(
                        ref this.network,
                        value)
                    && string.IsNullOrEmpty(this.name))
                {
                    this.OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the UnitId
        /// </summary>
        public byte UnitId
        {
            get => this.unitId;
            set
            {
                if (this.SetProperty(
                        ref this.unitId,
                        value)
                    && string.IsNullOrEmpty(this.name))
                {
                    this.OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     The Equals
        /// </summary>
        /// <param name="other">The other<see cref="Trigger" /></param>
        /// <returns>The <see cref="bool" /></returns>
        public bool Equals(Trigger? other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other)) return true;

            // Name is compared through the property, so a stored name equal to the generated one
            // matches a trigger that has no stored name. Every compared value is settable, so the
            // hash code changes as the trigger is edited.
            return Equals(this.network, other.network)
                && Equals(
                    this.unitId,
                    other.unitId)
                && Equals(this.inputNumber, other.inputNumber)
                && string.Equals(this.Name, other.Name);
        }

        /// <summary>
        ///     The Equals
        /// </summary>
        /// <param name="obj">The obj<see cref="object" /></param>
        /// <returns>The <see cref="bool" /></returns>
        public override bool Equals(object? obj) =>
            this.Equals(obj as Trigger);

        /// <summary>
        ///     The GetHashCode
        /// </summary>
        /// <returns>The <see cref="int" /></returns>
        public override int GetHashCode() =>
            this.network.GetHashCode()
            ^ this.unitId.GetHashCode()
            ^ this.inputNumber.GetHashCode()
            ^ (this.Name ?? string.Empty).GetHashCode();

        #endregion
    }
}
