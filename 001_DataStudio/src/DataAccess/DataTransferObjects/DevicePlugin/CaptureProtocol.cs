/*
 * Pairs a protocol's display name with its protocol UUID.
 */
using System;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class CaptureProtocol
{
    public string DisplayName { get; set; }

    public Guid ProtocolUuid { get; set; }
}
