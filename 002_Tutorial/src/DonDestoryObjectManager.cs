/// <summary>
/// The object that outlives scene loads; a local PC kept between scenes hangs under it.
/// </summary>
public class DonDestoryObjectManager : MonobehaviourSingleton<DonDestoryObjectManager>
{
}
