/*
 * IQProductInfoViewModel declares no members and serves only as a data context type.
 */
namespace IQToolControl.Controls
{
    public class IQProductInfoViewModel
    {
    }
}
