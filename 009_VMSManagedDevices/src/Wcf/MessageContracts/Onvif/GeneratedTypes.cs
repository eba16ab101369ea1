namespace Wcf.MessageContracts.Onvif {
  using System.Xml.Serialization;
  using System;
  using System.ServiceModel;
  using System.Threading.Tasks;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum CapabilityCategory {
        
        All,
        
        Analytics,
        
        Device,
        
        Events,
        
        Imaging,
        
        Media,
        
        PTZ,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum AutoFocusMode {
        
        AUTO,
        
        MANUAL,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum BacklightCompensationMode {
        
        OFF,
        
        ON,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum ClassType {
        
        Animal,
        
        Face,
        
        Human,
        
        Vehical,
        
        Other,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum DigitalIdleState {
        
        closed,
        
        open,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum DiscoveryMode {
        
        Discoverable,
        
        NonDiscoverable,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum Dot11AuthAndMangementSuite {
        
        None,
        
        Dot1X,
        
        PSK,
        
        Extended,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum Dot11Cipher {
        
        CCMP,
        
        TKIP,
        
        Any,
        
        Extended,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum Dot11SecurityMode {
        
        None,
        
        WEP,
        
        PSK,
        
        Dot1X,
        
        Extended,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum Dot11SignalStrength {
        
        None,
        
        [System.Xml.Serialization.XmlEnumAttribute("Very Bad")]
        VeryBad,
        
        Bad,
        
        Good,
        
        [System.Xml.Serialization.XmlEnumAttribute("Very Good")]
        VeryGood,
        
        Extended,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum Dot11StationMode {
        
        [System.Xml.Serialization.XmlEnumAttribute("Ad-hoc")]
        Adhoc,
        
        Infrastructure,
        
        Extended,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum AudioEncoding {
        
        G711,
        
        G726,
        
        AAC,
    }
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Wcf.MessageContracts.Onvif.CreatePullPoint")]
  public interface CreatePullPoint {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", ReplyAction="*")]
    [System.ServiceModel.FaultContractAttribute(typeof(Wcf.MessageContracts.Onvif.UnableToCreatePullPointFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", Name="UnableToCreatePullPointFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.NotUnderstoodType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.StorageReferencePath))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ArrayOfFileProgress))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.OSDConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ProfileStatus))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.AudioClassDescriptor))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ActionEngineEventPayload))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.AnalyticsStateInformation))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ReplayConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.GetRecordingJobsResponseItem))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.RecordingJobStateInformation))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.GetRecordingsResponseItem))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MediaAttributes))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.FindMetadataResultList))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.FindPTZPositionResultList))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.FindEventResultList))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.FindRecordingResultList))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MetadataFilter))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.PTZPositionFilter))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.SearchScope))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.RecordingSummary))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ReceiverStateInformation))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Receiver))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.LayoutOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.CodingCapabilities))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.PaneConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.CellLayout))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MotionExpressionConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.PolylineArrayConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.PolygonConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.SupportedAnalyticsModules))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.SupportedRules))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MessageDescription))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Message))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MoveOptions20))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ImagingOptions20))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ImagingStatus20))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.PTZPresetTourOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.PresetTour))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.GenericEapPwdConfigurationExtension))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.CertificateGenerationParameters))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MediaUri))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MetadataConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.AudioEncoder2ConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.VideoEncoder2ConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.VideoEncoderConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Profile))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.AnyHolder))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.SubscriptionPolicyType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.QueryExpressionType1))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ExtensibleDocumented))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.BaseFaultType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ProblemActionType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.AttributedAnyType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MetadataStream))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities8))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MaskOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Mask))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.VideoSourceMode1))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.StartStopMulticastStreaming))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.EncoderInstanceInfo))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.SetConfigurationResponse))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.GetConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MediaProfile))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ConfigurationRef))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities21))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ImagingPreset))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities7))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.MetadataInfo))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ConfigOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities6))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities5))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities4))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.RecordingOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities3))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.VideoSourceMode))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities2))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Capabilities1))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.Get))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.ConfigurationEntity))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Wcf.MessageContracts.Onvif.DeviceEntity))]
    CreatePullPointResponse1 CreatePullPoint(Wcf.MessageContracts.Onvif.CreatePullPointRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", ReplyAction="*")]
    System.Threading.Tasks.Task<Wcf.MessageContracts.Onvif.CreatePullPointResponse1> CreatePullPointAsync(Wcf.MessageContracts.Onvif.CreatePullPointRequest request);
  }
}
