namespace Lornevia.SensorIoManagement.SensorMMI
{
    using System;
    using Lornevia.CommonAndInterfaces.Interop.Communication;
    using Lornevia.CommonAndInterfaces.Interop.SensorManagement;
    using Lornevia.CommonAndInterfaces.Utility;
    using Lornevia.CommonAndInterfaces.Utility.Parameter;
    using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;

    /// <summary>
    /// This is the mebers class that implements IComponent and IParameterProvider. We have
    /// to use ParameterProviderComponent as base since we use paramaters to let the user define
    /// what commport to monitor.
    /// </summary>
    public class Reflector : ParameterProviderComponent, ICommDataReceiver
    {
        /// <summary>
        /// global port manager
        /// </summary>
        private IHWPortManager portManager;

        /// <summary>
        /// Comm process for port we want to record
        /// </summary>
        private ICommProcess inCommProcess;
        
        /// <summary>
        /// input port we are going to monitor
        /// </summary>
        private StringParameter inputPort = new StringParameter();

        /// <summary>
        /// output port we would like to send data to
        /// </summary>
        private StringParameter outputPort = new StringParameter();

        public Reflector()
        {
            // Only the name is set here; the parameters are registered separately in
            // InitializeParameters.
            this.ComponentName = "Reflector";
        }

        /// <summary>
        /// Get all services that we need
        /// </summary>
        /// <returns>true on success</returns>
        protected override bool OnAcquireServices()
        {
            this.InitializeParameters();

            // try to get port manager needed to acquire any ports
            this.portManager = LocateService<IHWPortManager>();

            // Success is reported even without a port manager. In that case ParameterChanging
            // subscribes to nothing.
            return true;
        }

        /// <summary>
        /// release services
        /// </summary>
        /// <returns>true on succes</returns>
        protected override bool OnStop()
        {
            return true;
        }

        /// <summary>
        /// release services
        /// </summary>
        /// <returns>true on succes</returns>
        protected override bool OnReleaseServices()
        {
            // The input port is un-subscribed, and parameters are cleaned up before the port
            // manager reference is dropped.
            (this.inCommProcess as ICommDataSubscription)?.Unsubscribe(this);
            this.inCommProcess = null;
            this.CleanupParameters();
            this.portManager = null;
            return true;
        }

        /// <summary>
        /// Initialize parameters
        /// </summary>
        private void InitializeParameters()
        {
            // "None" means no port. ParameterChanging compares against this literal, so the
            // default and that check must match.
            this.Add(this.inputPort.Initialize("InputPort", "Port for incomming data", "None"));
            this.Add(this.outputPort.Initialize("OutputPort", "Port to retransmitt data", "None"));
            this.ParameterChanged += new ParameterChangedEventHandler(this.Reflector_ParameterChanged);
            this.ParameterChanging += new ParameterChangingEventHandler(this.Reflector_ParameterChanging);
        }

        /// <summary>
        /// a parameter is changed
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="args">parameter change event</param>
        private void Reflector_ParameterChanging(object sender, ParameterChangingEventArgs args)
        {
            // The change is handled before it is applied, so the new port name is read from
            // args.Value.
            if (args.Name == this.inputPort.Name)
            {
                if (this.inCommProcess != null)
                {
                    // un-subscribe old port
                    (this.inCommProcess as ICommDataSubscription)?.Unsubscribe(this);
                    this.inCommProcess = null;
                }

                // setup for new port
                if ((string)args.Value != "None" && this.portManager != null && this.inCommProcess == null)
                {
                    object channel = null;
                    object handshake = null;
                    // args.Value must be a string; any other type throws InvalidCastException
                    // here.
                    this.portManager.GetHWPortProperties((string)args.Value, ref channel, ref handshake);
                    // A channel that is not an ICommProcess leaves inCommProcess null and nothing
                    // is subscribed.
                    this.inCommProcess = channel as ICommProcess;

                    // subscribe for incomming data on this port only
                    var subscribe = this.inCommProcess as ICommDataSubscription;
                    if (subscribe != null)
                    {
                        // Subscribes this component to incoming data from the input port only.
                        subscribe.Subscribe(this);
                    }
                }
            }
        }

        /// <summary>
        /// a parameter is changed
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="args">parameter change event</param>
        private void Reflector_ParameterChanged(object sender, ParameterChangedEventArgs args)
        {
        }

        /// <summary>
        /// data from the input port is sent out on the output port
        /// </summary>
        /// <param name="data">received data</param>
        public void DataReceived(byte[] data)
        {
            object channel = null;
            object handshake = null;
            if (this.outputPort.Value != "None" && this.portManager != null)
            {
                this.portManager.GetHWPortProperties(this.outputPort.Value, ref channel, ref handshake);
            }

            var outCommProcess = channel as ICommProcess;
            if (outCommProcess != null)
            {
                outCommProcess.Send(data);
            }
        }
    }
}
