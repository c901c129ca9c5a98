/*
 * Supplies a string key and an object of data.
 */
namespace BrabeMex.Data_Providers
{
    public interface IDataProvider
    {
        string GetKey();
        object GetData();
    }
}
