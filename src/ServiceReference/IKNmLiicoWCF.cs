using System;
using System.ServiceModel;

namespace KNmLiicoBD.ServiceReference
{
   [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
   [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmLiicoWCF", SessionMode = SessionMode.Required)]
   public interface IKNmLiicoWCF
   {
      // appserver methods
      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmLiicoWCF/AS_ApplyUpdatesResponse")]
      [ServiceKnownType(typeof(object[]))]
      object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmLiicoWCF/AS_GetRecordsResponse")]
      [ServiceKnownType(typeof(object[]))]
      object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmLiicoWCF/AS_DataRequestResponse")]
      [ServiceKnownType(typeof(object[]))]
      object AS_DataRequest(string ProviderName, object[] Data);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmLiicoWCF/AS_GetProviderNamesResponse")]
      object AS_GetProviderNames();

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmLiicoWCF/AS_GetParamsResponse")]
      [ServiceKnownType(typeof(object[]))]
      object AS_GetParams(string ProviderName, ref object OwnerData);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmLiicoWCF/AS_RowRequestResponse")]
      [ServiceKnownType(typeof(object[]))]
      object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/AS_Execute", ReplyAction = "http://kactus/IKNmLiicoWCF/AS_ExecuteResponse")]
      [ServiceKnownType(typeof(object[]))]
      void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmLiicoWCF/ProgramLoginResponse")]
      [ServiceKnownType(typeof(object[]))]
      int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/Generic", ReplyAction = "http://kactus/IKNmLiicoWCF/GenericResponse")]
      [ServiceKnownType(typeof(object[]))]
      int Generic(object[] pDataIN, out object[] pDataOUT);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmLiicoWCF/BuscarFechaServidorResponse")]
      DateTime BuscarFechaServidor();

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmLiicoWCF/ActualizarSalidasResponse")]
      void ActualizarSalidas(string pStCodProg);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmLiicoWCF/BuscarPathProgramaArregloResponse")]
      [ServiceKnownType(typeof(object[]))]
      void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmLiicoWCF/GenerarRMTResponse")]
      [ServiceKnownType(typeof(object[]))]
      int GenerarRMT(object[] pDataIN);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmLiicoWCF/AsignaEmpresaResponse")]
      [ServiceKnownType(typeof(object[]))]
      void AsignaEmpresa(object[] pDataIN);

      [OperationContract(Action = "http://kactus/IKNmLiicoWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmLiicoWCF/EjecutarSQLResponse")]
      [ServiceKnownType(typeof(object[]))]
      int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);


   }
}
