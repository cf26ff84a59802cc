/*
 * Three choices of user group: new users, existing users, or both.
 */
namespace Solvono.Shared.Enums
{
    public enum PromoForUsers { New, Existing, Both }
}
