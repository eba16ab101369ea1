/*
 * Imaging operations on one video source; every member takes the source's token and a Context.
 */
using Wcf.MessageContracts.Onvif;

namespace VMSManagedDevices.Onvif.Clients
{
  /// <summary>
  /// The read calls cover auto-focus mode, settings, move options and imaging options. The write
  /// calls set those values or drive and halt focus movement.
  /// </summary>
  internal interface IImagingClient
  {
    AutoFocusMode GetAutoFocusMode(string videoSourceToken, Context context);

    ImagingSettings20 GetImagingSettings(string videoSourceToken, Context context);

    MoveOptions GetMoveOptions(string videoSourceToken, Context context);

    ImagingOptions20 GetOptions(string videoSourceToken, Context context);

    void Move(string videoSourceToken, FocusMove focusMove, Context context);

    void SetAutoFocusMode(string videoSourceToken, AutoFocusMode autoFocusMode, Context context);

    void SetImagingSettings(string videoSourceToken, ImagingSettings20 imagingSettings, bool forcePersistence, Context context);

    void Stop(string videoSourceToken, Context context);
  }
}
