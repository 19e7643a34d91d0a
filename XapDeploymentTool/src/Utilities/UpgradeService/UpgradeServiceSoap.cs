using System;

namespace XapDeploymentTool.Utilities.UpgradeService
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContract(Namespace = "http://zallano.net/products/xapdeploymenttool/upgradeservice.asmx", ConfigurationName = "Utilities.UpgradeService.UpgradeServiceSoap")]
    internal interface UpgradeServiceSoap
    {
        [System.ServiceModel.OperationContract(Action = "http://zallano.net/products/xapdeploymenttool/upgradeservice.asmx/GetCurrentVersion", ReplyAction = "*")]
        GetCurrentVersionResponse GetCurrentVersion(GetCurrentVersionRequest request);

        [System.ServiceModel.OperationContract(AsyncPattern = true, Action = "http://zallano.net/products/xapdeploymenttool/upgradeservice.asmx/GetCurrentVersion", ReplyAction = "*")]
        IAsyncResult BeginGetCurrentVersion(GetCurrentVersionRequest request, AsyncCallback callback, object asyncState);

        GetCurrentVersionResponse EndGetCurrentVersion(IAsyncResult result);

        [System.ServiceModel.OperationContract(Action = "http://zallano.net/products/xapdeploymenttool/upgradeservice.asmx/GetUpgradeWebPageURL", ReplyAction = "*")]
        GetUpgradeWebPageURLResponse GetUpgradeWebPageURL(GetUpgradeWebPageURLRequest request);

        [System.ServiceModel.OperationContract(AsyncPattern = true, Action = "http://zallano.net/products/xapdeploymenttool/upgradeservice.asmx/GetUpgradeWebPageURL", ReplyAction = "*")]
        IAsyncResult BeginGetUpgradeWebPageURL(GetUpgradeWebPageURLRequest request, AsyncCallback callback, object asyncState);

        GetUpgradeWebPageURLResponse EndGetUpgradeWebPageURL(IAsyncResult result);
    }
}
