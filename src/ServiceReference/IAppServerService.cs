using System;
using System.ServiceModel;

namespace KNmRcesaBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", Name = "IKNmRcesaWCF", ConfigurationName = "ServiceReference.IKNmRcesaWCF", SessionMode = SessionMode.Required)]
    public interface IAppServerService
    {
        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRcesaWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRcesaWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object[] Params, ref Object OwnerData);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRcesaWCF/AS_DataRequestResponse")]
        Object AS_DataRequest(string ProviderName, Object[] Data);

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRcesaWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRcesaWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRcesaWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRcesaWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmRcesaWCF/ProgramLoginResponse")]
        int ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/Generic", ReplyAction = "http://kactus/IKNmRcesaWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int Generic(Object[] pDataIN, out Object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRcesaWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRcesaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRcesaWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object[] pDataOUT);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRcesaWCF/GenerarRMTResponse")]
        int GenerarRMT(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRcesaWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmRcesaWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmRcesaWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out string pStError);
        
    }
}
