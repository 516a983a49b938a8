namespace Snitch.Core.Web
{
    /// <summary>
    /// Message type codes carried as a ushort on the wire. Every member has an explicit value, so
    /// client, server and viewer must agree on the same table. Renumbering or reusing a value
    /// breaks peers that are not rebuilt at the same time.
    /// </summary>
    public enum RequestMarkEnum : ushort
    {
        /// <summary>
        /// 0 means no type, which is what an unset or zero-filled field decodes to.
        /// </summary>
        None = 0,

        /// <summary>
        /// Request codes run from 1 to 117 with no gaps; new requests cannot take these values.
        /// </summary>
        FinishUdpSpeedTestRequest = 1,

        HeartBeatRequest = 2,

        HelpClaimRequest = 3,

        PingRequest = 4,

        PublicIdRequest = 5,

        ResponseRequest = 6,

        SendCommandRequest = 7,

        SpeedTestRequest = 8,

        StartUdpSpeedTestRequest = 9,

        StopSessionRequest = 10,

        TimeTestRequest = 11,

        UdpSpeedTestRequest = 12,

        CatchFilePacketRequest = 13,

        CheckFilePacketsRequest = 14,

        GiveMeFileRequest = 15,

        GiveMeScreenshotRequest = 16,

        RemoveReadOnlyRequest = 17,

        StartFileSendRequest = 18,

        CancelTurnRequest = 19,

        CheckOnlineRequest = 20,

        ConnectStringRequest = 21,

        FinishSessionRequest = 22,

        GalyaCancelRdpSessionRequest = 23,

        NakinHalaticRequest = 24,

        OpenDesktopShareRequest = 25,

        SendClientInfoRequest = 26,

        SendConnectStringRequest = 27,

        TucTucRequest = 28,

        TurnClientRequest = 29,

        WhatRequest = 30,

        WorkerHeartBeatRequest = 31,

        PauseSecurePortalRequest = 32,

        ReOpenPortalRequest = 33,

        ReSendBufferRequest = 34,

        ReSendEventRequest = 35,

        ReSendFrameRequest = 36,

        ResumeSecurePortalRequest = 37,

        StopSecurePortalRequest = 38,

        ActualSequenceRequest = 39,

        CloseCurrentConnectionWindowRequest = 40,

        ClosePortalRequest = 41,

        CloseProgressBarRequest = 42,

        FinishProgressBarRequest = 43,

        GetPotralInfoRequest = 44,

        GoISozdalRequest = 45,

        LVRDPConnectInfoRequest = 46,

        NewViewerConnectedRequest = 47,

        OpenFolderRequest = 48,

        OpenPortalRequest = 49,

        PrepareProgressBarRequest = 50,

        SendThisFileRequest = 51,

        StartLVRDPRequest = 52,

        UpdateProgressBarRequest = 53,

        GetMonitorListRequest = 54,

        SetDesktopSharedRectRequest = 55,

        AnswerSpecialUdpPingRequest = 56,

        CatchChunkRequest = 57,

        CatchClipboardPacketRequest = 58,

        ChangeDesktopRequest = 59,

        ChangeMonitorRequest = 60,

        CheckChunkRequest = 61,

        CheckClipboardPacketsRequest = 62,

        ChunkReportRequest = 63,

        ConfigTraficRequest = 64,

        DesktopCountRequest = 65,

        FrameFinishedRequest = 66,

        GetMessageRequest = 67,

        HandRequest = 68,

        JumpHandRequest = 69,

        ReConnectRequest = 70,

        SendKeyboardEventRequest = 71,

        SendMouseEventRequest = 72,

        SpecialUdpPingRequest = 73,

        StartClipboardSendRequest = 74,

        ToSendSessionStatRequest = 75,

        TurnWLDesktopRequest = 76,

        UpdatePortalParametersRequest = 77,

        ReSendAnswerRequest = 78,

        ReSendRequest = 79,

        UdpHandShakeRequest = 80,

        ViaMtuTestRequest = 81,

        DisableTeredoRequest = 82,

        EnableTeredoRequest = 83,

        PrepareTeredoRequest = 84,

        AltCtrlDelRequest = 85,

        AskAcceptConnectionRequest = 86,

        AskStartShareRequest = 87,

        CatchChunkRequestA = 88,

        CloseClientAppRequest = 89,

        CollectBugReportInfoRequest = 90,

        ConnectMeRequest = 91,

        ConnectToDesktopRequest = 92,

        CreateShareSessionRequest = 93,

        DelAdminRequest = 94,

        ForceUpdateRequest = 95,

        GetPersonRequest = 96,

        GetUacStatusRequest = 97,

        IncreasedAttentionWorkerHSRequest = 98,

        MessageRequest = 99,

        ReSendTechnicalSupportRequest = 100,

        RestartMeToAdminRequest = 101,

        SendRejectRequest = 102,

        SendRequestFilesRequest = 103,

        SendRequestRequest = 104,

        ShowPleaseUpdateRequest = 105,

        ShowRejectRequest = 106,

        StartDesktopShareRequest = 107,

        StartLookToPortalRequest = 108,

        StopRdpSessionRequest = 109,

        StopRdpTurnSessionRequest = 110,

        SupportAuthorizationApiRequest = 111,

        SyncPersonRequest = 112,

        ToWorkerHSRequest = 113,

        UpdateClientOptionsRequest = 114,

        UpdateStatusDeskRequest = 115,

        UpdateTeredoStatusRequest = 116,

        WStartShareRDPsessionRequest = 117,

        /// <summary>
        /// Sits between the request and response ranges, apart from both.
        /// </summary>
        MultiPacket = 118,

        /// <summary>
        /// Response codes run from 119 to 149. They are numbered apart from their requests, so the
        /// difference between a request and its response is not a fixed offset. For example,
        /// HeartBeatRequest is 2 and HeartBeatResponse is 119.
        /// </summary>
        HeartBeatResponse = 119,

        OkResponse = 120,

        PingResponse = 121,

        PublicIdResponse = 122,

        SpeedTestResponse = 123,

        StartUdpSpeedTestResponse = 124,

        TimeTestResponse = 125,

        CheckFilePacketsResponse = 126,

        CheckOnlineResponse = 127,

        NakinutHalaticResponse = 128,

        SendClientInfoResponse = 129,

        TucTucResponse = 130,

        TurnClientResponse = 131,

        StartLVRDPResponse = 132,

        GetMonitorListResponse = 133,

        CatchClipboardPacketResponse = 134,

        CheckChunkResponse = 135,

        CheckClipboardPacketsResponse = 136,

        HandResponse = 137,

        ReSendAnswerResponse = 138,

        ReSendResponse = 139,

        UdpHandShakeResponse = 140,

        ViaMtuTestResponse = 141,

        AskAcceptConnectionResponse = 142,

        AskStartShareResponse = 143,

        GetPersonResponse = 144,

        GetUacStatusResponse = 145,

        SendRequestResponse = 146,

        StartDesktopShareResponse = 147,

        SyncPersonResponse = 148,

        ToWorkerHSResponse = 149,

        /// <summary>
        /// Reserved values at the top of the table; a new code should take one of these or go above
        /// 151.
        /// </summary>
        ______empty3 = 150,

        ______empty4 = 151
    }
}
