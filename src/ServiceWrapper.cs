using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery.Discovery;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session-bound channel to the application server at net.tcp://{host}:{port}/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
namespace KactusDiscovery.Discovery
{
    /// <summary>
    /// Gives each operation's serializer the known types that the contract's operations name
    /// ([ServiceKnownType]); Mono's formatter leaves them out for synchronous operations, and
    /// AS_GetProviderNames names none. Used by the client and by the stand-in server.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly Type[] knownTypes;

        KnownTypesBehavior(OperationDescription operation, Type[] knownTypes) : base(operation)
        {
            this.knownTypes = knownTypes;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(this.knownTypes));
        }

        public static void Apply(ContractDescription contract)
        {
            Type[] knownTypes = contract.Operations.SelectMany(operation => operation.KnownTypes).Distinct().ToArray();
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation, knownTypes));
            }
        }
    }
}
