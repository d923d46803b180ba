/*
 * Holds the four shared Prism composite commands: default, apply, save and load. Views register
 * their own child commands into these.
 */
using Prism.Commands;

namespace ELeetX.Core
{
    public class ApplicationCommands : IApplicationCommands
    {
        /// <summary>
        /// The true argument turns on activity monitoring, so each composite consults and runs only
        /// active child commands that implement IActiveAware.
        /// </summary>
        private CompositeCommand _defaultCommand = new CompositeCommand(true);
        private CompositeCommand _applyCommand = new CompositeCommand(true);
        private CompositeCommand _saveCommand = new CompositeCommand(true);
        private CompositeCommand _loadCommand = new CompositeCommand(true);

        public CompositeCommand DefaultCommand
        {
            get { return _defaultCommand; }
        }

        public CompositeCommand ApplyCommand
        {
            get { return _applyCommand; }
        }

        public CompositeCommand SaveCommand
        {
            get { return _saveCommand; }
        }

        public CompositeCommand LoadCommand
        {
            get { return _loadCommand; }
        }
    }
}
