/*
 * Wraps a version control service and subscribes its NonFatalError handler unless the service is
 * null.
 */
using Microsoft.TeamFoundation.VersionControl.Client;

internal partial class TfVersionControlServer_managed
{
    public TfVersionControlServer_managed(VersionControlServer versionControl)
    {
        _versionControl = versionControl;
        if (_versionControl != null)
            _versionControl.NonFatalError += NonFatalError;
    }
}
