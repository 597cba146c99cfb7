using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmIsarlBD
{
    #region WCF
        [ComVisible(true)]
        [Guid("65908BDB-B37A-450F-8B4D-9C246FBC4AED")]
        public interface IKNmIsarl
        {
            void Set_Appserver(string valueA, string valueB);
            int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
            int Generic(object pDataIN, out object pDataOUT);
            System.DateTime BuscarFechaServidor();
            void ActualizarSalidas(string pStCodProg);
            void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
            int GenerarRMT(object pDataIN);
            void AsignaEmpresa(object pDataIN);
            int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
            int procesar(object pDataIn, out object pDataOut, out string pStError);
            int progreso(object pDataIn, out object pDataOut, out string pStError);
        }
    #endregion WCF
}
namespace KNmIsarlBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmIsarlWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IAppServerWcf
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmIsarlWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmIsarlWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmIsarlWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmIsarlWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmIsarlWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmIsarlWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/AS_Execute", ReplyAction = "http://kactus/IKNmIsarlWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmIsarlWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/Generic", ReplyAction = "http://kactus/IKNmIsarlWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmIsarlWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmIsarlWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmIsarlWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmIsarlWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmIsarlWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmIsarlWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/procesar", ReplyAction = "http://kactus/IKNmIsarlWCF/procesarResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int procesar(object[] pDataIn, out object[] pDataOut, out string pStError);
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmIsarlWCF/progreso", ReplyAction = "http://kactus/IKNmIsarlWCF/progresoResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int progreso(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
