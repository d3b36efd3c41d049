/*
 * Defines the WCF service contract that KNmBepro calls through its channel. Each operation has a
 * fixed SOAP action and reply action under the contract namespace. SessionMode.Required means the
 * binding must support sessions, and all calls on one channel share a single server-side session.
 * That is why KNmBepro logs in again after it rebuilds the channel. ServiceKnownType(object[])
 * lets object-typed parameters and results carry object arrays through serialization. Where
 * KNmBepro accepts object, the contract often takes object[], so the wrapper casts or wraps its
 * inputs.
 */
namespace KNmBeproBD.ServiceReference {
    
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmBeproWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmBeproWCF {
        
        /// <summary>
        /// ErrorCount comes back as an out value, and OwnerData travels in both directions.
        /// KNmBepro returns DBNull.Value in place of a null result.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmBeproWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is a ref object[] here, unlike the ref object of AS_Execute. KNmBepro discards
        /// the array the service sends back.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmBeproWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data must be an array. KNmBepro sends new object[] { "" } when its caller passes DBNull.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmBeproWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <summary>
        /// The only operation with no parameters; KNmBepro retries it once after a reconnect.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmBeproWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/AS_GetParams", ReplyAction="http://kactus/IKNmBeproWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        /// <summary>
        /// Row and OwnerData are plain objects. The known-type attribute allows either of them to
        /// hold an object array.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmBeproWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// Params and OwnerData are both ref object, so KNmBepro passes its caller's references
        /// straight through.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/AS_Execute", ReplyAction="http://kactus/IKNmBeproWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// KNmBepro treats a result of 1 as a failed login. pStError carries the server's error
        /// text, and pDataOUT the login output.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/ProgramLogin", ReplyAction="http://kactus/IKNmBeproWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <summary>
        /// Takes and returns object arrays. The meaning of the int result is not interpreted by
        /// KNmBepro, which returns it unchanged.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/Generic", ReplyAction="http://kactus/IKNmBeproWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Takes no input and returns a DateTime, which KNmBepro passes through without conversion.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmBeproWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        /// <summary>
        /// Takes only a program code string and returns nothing, so failures can only arrive as
        /// exceptions.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmBeproWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <summary>
        /// Returns nothing directly. The result array comes back only through the out parameter
        /// pDataOUT.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmBeproWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        /// <summary>
        /// Takes an input array and returns an int result, which KNmBepro returns unchanged.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/GenerarRMT", ReplyAction="http://kactus/IKNmBeproWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        /// <summary>
        /// Takes an input array and returns nothing.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmBeproWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Returns an int result together with an output array and error text. KNmBepro does not
        /// resend this call after a communication failure.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBeproWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmBeproWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
    
}
