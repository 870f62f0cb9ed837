/*
 * Runs the engine's database setup wizard for the setup program, after writing a banner line
 * through the program's log so the wizard's output stands apart.
 */
using System;
using RalreTra.Engine.Data.Schema;
using DN = System.Data.SqlClient;

namespace RalreTra.Setup
{
    class DatabaseSetup
    {
        private Program m_prog;
        public DatabaseSetup(Program prog) 
        {
            m_prog = prog;
        }

        public void Run(string command)
        {
            RalreTra.Engine.Index.DatabaseSetup setup = new RalreTra.Engine.Index.DatabaseSetup();
            m_prog.LogWrite("-=-=-=-=-=-=-=-=-=- Database Setup -=-=-=-=-=-=-=-=-=-=-");
            setup.RunSetupWizard();
        }
    }
}
