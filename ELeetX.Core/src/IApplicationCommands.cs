/*
 * Contract for the four shared composite commands, which ApplicationCommands implements as
 * read-only properties.
 */
using Prism.Commands;

namespace ELeetX.Core
{
    public interface IApplicationCommands
    {
        CompositeCommand DefaultCommand { get; }
        CompositeCommand ApplyCommand { get; }
        CompositeCommand SaveCommand { get; }
        CompositeCommand LoadCommand { get; }
    }
}
