/*
 * Names an encryption kind; DesPassword, its only member, has the value 2.
 */
namespace Utility
{
    public enum EncryptType
    {
        DesPassword = 2
    }
}
