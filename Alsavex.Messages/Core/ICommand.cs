/*
 * Declares an empty marker interface that gives implementing types no members.
 */
namespace Alsavex.Messages.Core
{
    public interface ICommand
    {
    }
}
