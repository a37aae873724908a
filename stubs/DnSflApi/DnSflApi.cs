/* Stand-in for the maker's SFL API assembly (DnSflApi.dll), which cannot be had here.
 * It holds only the two types that DnJft uses, the start and end states that
 * DNJFT_INIT_INFO.StartState and DNJFT_CLOSE_INFO.EndState hold. No member of them is used. */
namespace DnSflApi
{
    public enum DNTSS
    {
    }
    public enum DNTES
    {
    }
}
