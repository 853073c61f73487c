namespace GALREVAN.Framework.Business;

/// <summary>
/// The user on whose behalf a service is called; passed through by the callers.
/// </summary>
public class RequestUser
{
}
