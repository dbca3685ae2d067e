using System;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared;
using ZenriVel.UI.Properties;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Serialization;

namespace ZenriVel.Tray.Networks
{
    /// <summary>
    /// Base clas for networks
    /// </summary>
    [DebuggerDisplay("{UINetworkDescription} - {Name}")]
    public abstract class NetworkBase : ObservableObject, IEquatable<NetworkBase>
    {
        private readonly Guid _id;
        private string _UINetworkDescription;
        private string _name;
        private int _SortCode;
        private readonly NetworkStatus _status;

        /// <summary>
        /// Generate network connection description string
        /// </summary>
        public abstract string ConnectionDesc { get; }



        #region Constructors


        public abstract NetworkBase DeepClone();



        /// <summary>
        /// Create new network
        /// </summary>
        protected NetworkBase()
        {
            // Text fields start empty rather than null so the UI and equality checks never see
            // null.
            _UINetworkDescription = string.Empty;
            _name = string.Empty;
            _status = new NetworkStatus();
            _id = Guid.NewGuid();

        }


        /// <summary>
        /// Create new copy from another network
        /// </summary>
        /// <param name="network"></param>
        protected NetworkBase(NetworkBase network)
        {
            _UINetworkDescription = string.Empty;
            _name = string.Empty;
            // Status is not copied; every copy gets its own new status object.
            _status = new NetworkStatus();

            // The copy keeps the source's Id, so a clone stays equal to its original until its
            // name or settings change.
            _id = network.Id;
            UINetworkDescription = network.UINetworkDescription;
            Name = network.Name;
        }


        #endregion





        /// <summary>
        /// Unique identification number for network
        /// </summary>
        public Guid Id => _id;




        /// <summary>
        /// Network Description for user Interface
        /// </summary>
        public string UINetworkDescription
        {
            get => _UINetworkDescription;
            protected set => SetProperty(ref _UINetworkDescription, value);
        }


        /// <summary>
        /// Name of the network
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }





        /// <summary>
        /// Used for placement of network when sorting
        /// </summary>
        public int SortCode
        {
            get => _SortCode;
            set => SetProperty(ref _SortCode, value);
        }


        /// <summary>
        /// Status for network output
        /// </summary>
        public NetworkStatus Status => _status;




        #region //---[ Support ]-------------------------------------------->





        /// <summary>
        /// Creates hash code for network
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses only the Id, which never changes after construction. Renaming a
            // network therefore keeps its hash stable, and equal networks always share a hash.
            return Id.GetHashCode();
        }


        /// <summary>
        /// Compairs networks for 'Equatable' use
        /// </summary>
        /// <param name="obj">Object to compair to</param>
        /// <returns></returns>
        public bool Equals(NetworkBase? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Equality needs both the same Id and the same Name, so renaming one of two copies
            // makes them unequal.
            return Id == obj.Id && Name == obj.Name;
        }


        #endregion



    }



    /// <summary>
    /// Represents a LOR Serial Network
    /// </summary>
    public sealed class LORSerialNetwork : SerialNetwork, IEquatable<LORSerialNetwork>
    {

        private int _networkNumber;
        private LORNetworkSpeed _LORNetworkSpeed;
        private bool _IsEnhanced;



        #region Constructors






        /// <summary>
        /// Create a new network connection entry
        /// </summary>
        public LORSerialNetwork()
        {
            // Setters only recalculate on a change, and the default field values never pass
            // through them, so the description is built here once.
            RecalcAll();
        }


        /// <summary>
        /// Create a copy of another serial com port
        /// </summary>
        /// <param name="copy"></param>
        public LORSerialNetwork(LORSerialNetwork copy)
            : base(copy)
        {
            // Each setter acts only when the value differs from the default. For a source with
            // network number 0, this leaves SortCode at 0 and keeps the description copied by the
            // base constructor.
            NetworkNumber = copy.NetworkNumber;
            IsEnhanced = copy.IsEnhanced;
            Speed = copy.Speed;
        }





        #endregion




        /// <summary>
        /// LOR Network number
        /// </summary>
        public int NetworkNumber
        {
            get => _networkNumber;
            set
            {
                if( SetProperty( ref _networkNumber, value ))
                {
                    RecalcAll();
                    // This keeps numbered networks together after lower codes. For example,
                    // network 3 sorts as 10003.
                    SortCode = 10000 + _networkNumber;
                }
            }
        }



        /// <summary>
        /// The Network speed
        /// </summary>
        public LORNetworkSpeed Speed
        {
            get => _LORNetworkSpeed;
            set
            {
                if( SetProperty(ref _LORNetworkSpeed, value ))
                {
                    // BaudRate follows Speed only when Speed changes. Setting the same speed again
                    // does not reset it.
                    BaudRate = NetworkPreferences.GetBaudRate(value);
                }

            }
        }



        /// <summary>
        /// Is the network an LOR Enhanced S&amp;L Network
        /// </summary>
        public bool IsEnhanced
        {
            get => _IsEnhanced;
            set
            {
                if( SetProperty(ref _IsEnhanced, value ))
                {
                    RecalcAll();
                }
            }
        }



        /// <summary>
        /// Describes the network connection (port and speed)
        /// </summary>
        public override string ConnectionDesc
        {
            get
            {
                return "LOR Network " + PortNumber.ToString() + " : " + NetworkPreferences.ToSpeedDesc( Speed );
            }
        }






        #region For LibraryEditor Support



        /// <summary>
        /// Build a has code for the network
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // This override pairs with the Equals override and keeps the Id-only hash, so equal
            // networks hash the same.
            return base.GetHashCode();
        }



        /// <summary>
        /// Determines if the networks connection are the same
        /// </summary>
        /// <param name="obj">Network to compair to</param>
        /// <returns>True if equal</returns>
        public override bool Equals(object? obj)
        {
            // Any object that is not an LORSerialNetwork, including null, becomes null here and
            // compares as false.
            return Equals(obj as LORSerialNetwork);
        }


        /// <summary>
        /// Determines if the networks connection are the same
        /// </summary>
        /// <param name="obj">Network to compair to</param>
        /// <returns>True if equal</returns>
        public bool Equals( LORSerialNetwork? obj)
        {
            if (obj is null)
            {
                return false;
            }

            // The base check covers the same-instance case and the Id and Name match. The network
            // settings must also agree.
            return base.Equals(obj)
                && NetworkNumber == obj.NetworkNumber
                && IsEnhanced == obj.IsEnhanced
                && Speed == obj.Speed;
        }

        /// <summary>
        /// Create a deep clone of network
        /// </summary>
        /// <returns></returns>
        public override NetworkBase DeepClone()
        {
            return new LORSerialNetwork( this );
        }


        #endregion


        #region Support


        /// <summary>
        /// Updates User Interface Network Description after network state change
        /// </summary>
        private void RecalcAll()
        {
            // This reads the private field because it is also called from the default constructor,
            // where no number has been set.
            var netName = NetworkPreferences.Instance.GetLorNetName( _networkNumber );
   
            var sb = new StringBuilder();
            sb.Append( "Network: ");
            sb.Append( netName );
            // The enhanced label is padded with two spaces on each side, giving "Network: " + name
            // + "  " + label + "  ".
            if( IsEnhanced) 
            {
                sb.Append("  ");
                sb.Append(Resources.LOREnhanced);
                sb.Append("  ");
            }


            UINetworkDescription = sb.ToString();
        }




        #endregion


    }


}
