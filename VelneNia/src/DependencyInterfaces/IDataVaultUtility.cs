/*
 * Declares key-value storage whose set and get both return a success flag.
 */
namespace VelneNia.DependencyInterfaces
{
    public interface IDataVaultUtility
    {
        bool SetValueForKey(string vaultKey, string value);

        bool GetValueForKey(string vaultKey, out string value);
    }
}
