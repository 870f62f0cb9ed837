/*
 * Runs the engine's pre-conversion shrink on the database for the setup program, after writing a
 * banner line through the program's log so its output stands apart.
 */
using System;
using RalreTra.Engine.Data.Schema;
using DN = System.Data.SqlClient;
using System.Windows.Forms;

namespace RalreTra.Setup
{
    class PreConversionShrink
    {
        private Program m_prog;
        public PreConversionShrink(Program prog) 
        {
            m_prog = prog;
        }

        public void Run(string command)
        {
            RalreTra.Engine.Index.DatabaseSetup setup = new RalreTra.Engine.Index.DatabaseSetup();
            m_prog.LogWrite("-=-=-=-=-=-=-=-=-=- Pre Conversion Shrink -=-=-=-=-=-=-=-=-=-=-");
            setup.PreConversionShrink();
        }
    }
}
