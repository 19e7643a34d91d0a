/*
 * Declares a change-notification event whose arguments carry both the changing property's name and
 * its new value.
 */
namespace Zallano.Foundations.Common.Objects
{
    public delegate void PropertyChangingWithValueEventHandler(object sender, PropertyChangingWithValueEventArgs e);
    
    public interface INotifyPropertyChangingWithValue
    {
        event PropertyChangingWithValueEventHandler PropertyChangingWithValue;
    }
}
