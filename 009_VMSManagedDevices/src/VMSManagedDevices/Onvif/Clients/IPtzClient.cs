/*
 * PTZ operations keyed three ways: by profile token for moves and presets, by node token for
 * nodes, and by configuration token for configuration options; each takes a Context.
 */
using System.Collections.Generic;
using Wcf.MessageContracts.Onvif;

namespace VMSManagedDevices.Onvif.Clients
{
  internal interface IPtzClient
  {
    void ContinuousMove(string profileToken, PTZSpeed velocity, Context context);

    PTZNode GetNode(string nodeToken, Context context);

    PTZNode[] GetNodes(Context context);

    IList<PTZPreset> GetPresets(string profileToken, Context context);

    PTZConfigurationOptions GetPtzConfigurationOptions(string configurationToken, Context context);

    IList<PTZConfiguration> GetPtzConfigurations(Context context);

    void GotoHomePosition(string profileToken, Context context);

    void GotoPreset(string profileToken, string presetToken, Context context);

    void RemovePreset(string profileToken, string presetToken, Context context);

    /// <summary>
    /// Takes both a preset name and a preset token alongside the profile token.
    /// </summary>
    void SetPreset(string profileToken, string presetName, string presetToken, Context context);

    /// <summary>
    /// Two flags, panTilt and zoom, are passed with the profile token.
    /// </summary>
    void StopMove(string profileToken, bool panTilt, bool zoom, Context context);
  }
}
