using System.CodeDom.Compiler;
using System.ServiceModel;


namespace KNmRpranBD.ServiceReference
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRpranWCF", SessionMode=SessionMode.Required)]
    public interface IKNmRpranWCF
    {

        [OperationContract(Action="http://kactus/IKNmRpranWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRpranWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmRpranWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmRpranWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmRpranWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRpranWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action="http://kactus/IKNmRpranWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRpranWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action="http://kactus/IKNmRpranWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRpranWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmRpranWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmRpranWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmRpranWCF/AS_Execute", ReplyAction="http://kactus/IKNmRpranWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKNmRpranWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRpranWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContract(Action="http://kactus/IKNmRpranWCF/Generic", ReplyAction="http://kactus/IKNmRpranWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKNmRpranWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRpranWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContract(Action="http://kactus/IKNmRpranWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRpranWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action="http://kactus/IKNmRpranWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRpranWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKNmRpranWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRpranWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContract(Action="http://kactus/IKNmRpranWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRpranWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContract(Action="http://kactus/IKNmRpranWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRpranWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
