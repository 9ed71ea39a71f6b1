namespace GARTEVIO.CYTATIX.fxApi {
  using System;
  using System.Web.Services;
  using System.Web.Services.Protocols;
  using System.Xml.Serialization;
  
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void ActivateUserCompletedEventHandler(object sender, ActivateUserCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void ActivateUsersCompletedEventHandler(object sender, ActivateUsersCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void AssignMessageCompletedEventHandler(object sender, AssignMessageCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void AuthenticateUserCompletedEventHandler(object sender, AuthenticateUserCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void CancelMessageCompletedEventHandler(object sender, CancelMessageCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void CreateInboundRouteCompletedEventHandler(object sender, CreateInboundRouteCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void CreateUser1CompletedEventHandler(object sender, CreateUser1CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void CreateUser2CompletedEventHandler(object sender, CreateUser2CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void CreateUserCompletedEventHandler(object sender, CreateUserCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DeactivateUserCompletedEventHandler(object sender, DeactivateUserCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DeactivateUsersCompletedEventHandler(object sender, DeactivateUsersCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DelegateMessageCompletedEventHandler(object sender, DelegateMessageCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DeleteMessageCompletedEventHandler(object sender, DeleteMessageCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DisabledInboudRouteCompletedEventHandler(object sender, DisabledInboudRouteCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DownloadMessageByte1CompletedEventHandler(object sender, DownloadMessageByte1CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DownloadMessageByte2CompletedEventHandler(object sender, DownloadMessageByte2CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DownloadMessageByte3CompletedEventHandler(object sender, DownloadMessageByte3CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void DownloadMessageByteCompletedEventHandler(object sender, DownloadMessageByteCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void ForwardToUserCompletedEventHandler(object sender, ForwardToUserCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetDomainListCompletedEventHandler(object sender, GetDomainListCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageDetails1CompletedEventHandler(object sender, GetMessageDetails1CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageDetailsCompletedEventHandler(object sender, GetMessageDetailsCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageList1CompletedEventHandler(object sender, GetMessageList1CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageList2CompletedEventHandler(object sender, GetMessageList2CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageList3CompletedEventHandler(object sender, GetMessageList3CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageList4CompletedEventHandler(object sender, GetMessageList4CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageList5CompletedEventHandler(object sender, GetMessageList5CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageList6CompletedEventHandler(object sender, GetMessageList6CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageList7CompletedEventHandler(object sender, GetMessageList7CompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageListCompletedEventHandler(object sender, GetMessageListCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMessageStatusCompletedEventHandler(object sender, GetMessageStatusCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
  public delegate void GetMsgFoldersCompletedEventHandler(object sender, GetMsgFoldersCompletedEventArgs e);
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://welsarixserver/services/")]
  public enum AddressType {
    
    Fax,
    
    Email,
    
    FaxRaw,
  }
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://welsarixserver/services/")]
  public enum ConditionType {
    
    None,
    
    BarCode,
    
    FaxPortNo,
    
    RoutingDigits,
    
    RemoteCallerID,
    
    RemoteCSID,
    
    ServerName,
  }
}
