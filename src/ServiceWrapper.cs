using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at host and port, at the service
    /// named after the contract without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            // The contract requires a session, which NetTcpBinding gives.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1));
            object channel = null;
            Exception failure = null;
            try
            {
                channel = new ChannelFactory<T>(binding, address).CreateChannel();
            }
            catch (SocketException e)
            {
                // Mono connects while it creates a session channel, where WCF connects on the first
                // call: the failure is raised by the first call instead.
                failure = e;
            }
            Channel = (T)new TransportChannel(channel, failure).GetTransparentProxy();
        }

        public T Channel { get; private set; }

        /// <summary>
        /// Forwards every call to the channel, and raises the socket and IO errors of Mono's TCP
        /// transport as the CommunicationException that WCF raises for a transport failure.
        /// </summary>
        class TransportChannel : RealProxy, IRemotingTypeInfo
        {
            readonly object channel;
            readonly Exception failure;

            public TransportChannel(object channel, Exception failure)
                : base(typeof(T))
            {
                this.channel = channel;
                this.failure = failure;
            }

            public string TypeName { get; set; }

            /// <summary>Lets the caller cast to IClientChannel, as it can with the channel itself.</summary>
            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(channel);
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                Exception error = failure;
                if (channel != null)
                {
                    try
                    {
                        object result = call.MethodBase.Invoke(channel, args);
                        return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                    }
                    catch (TargetInvocationException e)
                    {
                        error = e.InnerException;
                    }
                }
                if (error is SocketException || error is IOException)
                    error = new CommunicationException(error.Message, error);
                return new ReturnMessage(error, call);
            }
        }
    }
}
