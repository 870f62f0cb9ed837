/*
 * Provides the base type for command-line commands. A subclass implements Execute and inherits a
 * Name derived from its own runtime type name, which help output and command parsing can use
 * unless the subclass overrides it.
 */
namespace Microsoft.Test.CommandLineParsing
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A command with a parameter class that represents an operation to be carried out on an object.
    /// </summary>
    /// <remarks>
    ///     <p>The command pattern provides a minimal framework for providing much more advanced command line 
    /// parsing capabilities. The uses of this are best seen when combined with the other utility 
    /// classes provided for command parsing. This combination is called a <see cref="Command"/> 
    /// architecture, the usage of which can be summed up in these few steps:</p>
    ///     <list type="bullet">
    ///        <item><description>Create a class derived from <see cref="Command{TParameters}"/>. This will serve as the entities that do all of your
    /// interaction during command line parsing, so it should derive from the base class to provide any
    /// methods and/or properties it requires.</description></item>
    ///        <item><description>Create a class that serves as the strongly-typed representation of all of your commands line 
    /// parameters. The process of deserializing the command arguments to an instance of this type can 
    /// be done any number of ways, but the recommended way is using an instance of a <see cref="ArgumentCollection"/> 
    /// derived type and <see cref="ArgumentParser"/>.</description></item>
    ///        <item><description>Register the commands using a <see cref="CommandParser"/> or <see cref="CommandData"/> type.</description></item>
    ///        <item><description>Use the <see cref="CommandParser"/> to determine which command was chosen and get the command to be executed, 
    /// deserialize the command line parameters and run it.</description></item>
    ///     </list>
    /// </remarks>
    [SuppressMessage(
        "Microsoft.Maintainability", 
        "CA1012:AbstractTypesShouldNotHaveConstructors", 
        Justification = "Just being defensive in case we decide to have a need for a constructor here.")]
    public abstract class Command
    {
        /// <summary>
        /// Gets the name of the command (this is used when displaying help and in command parsing).
        /// </summary>
        /// <value>The name of the command (by default this is the name of the command class minus the 'Command' suffix).</value>
        public virtual string Name
        {
            get
            {
                // GetType returns the most derived type, so the name comes from the concrete
                // subclass and not from Command itself.
                string name = this.GetType().Name;
                // The search is ordinal and finds the last "Command"; the index is -1 when the
                // name has none.
                int commandindex = name.Contains("Command") ? name.LastIndexOf("Command", System.StringComparison.Ordinal) : -1;
                // Remove truncates from that index to the end, so more than a suffix can go.
                // "CopyCommand" gives "Copy", "CopyCommandHelper" also gives "Copy",
                // "CommandLineCommand" gives "CommandLine", and a name without "Command", or with
                // it only at the start such as "CommandLine", comes back unchanged.
                return commandindex > 0 ? name.Remove(commandindex) : name;
            }
        }

        /// <summary>
        /// Executes an operation on the object this command represents. The parameters are expected to have
        /// been instantiated already.
        /// </summary>
        public abstract void Execute();
    }
}
