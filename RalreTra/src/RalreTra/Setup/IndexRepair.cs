/*
 * Runs the engine's index repair wizard for the setup program, after writing a banner line through
 * the program's log so the repair output stands apart.
 */
using System;
using RalreTra.Engine.Data.Schema;
using DN = System.Data.SqlClient;
using System.Windows.Forms;

namespace RalreTra.Setup
{
    class IndexRepair
    {
        private Program m_prog;
        public IndexRepair(Program prog) 
        {
            m_prog = prog;
        }

        public void Run(string command)
        {
            RalreTra.Engine.Index.DatabaseSetup setup = new RalreTra.Engine.Index.DatabaseSetup();
            m_prog.LogWrite("-=-=-=-=-=-=-=-=-=- Running Repair Wizard -=-=-=-=-=-=-=-=-=-=-");
            setup.RunRepairWizard();
        }

    }
}
