/*
 * Runs the game's Net_ST against a GameServer.Server bound to port 0, so the operating system
 * picks a free port. The constructor publishes host and port through environment variables before
 * connecting. Dispose disconnects, stops the server and clears the variables. The single test
 * checks how a call ends once the server is gone.
 */
using System;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's Net_ST against the server stand-in, started on a free loopback port.</summary>
    public class NetTests : Harness
    {
        readonly Server m_server = new Server(1);

        public NetTests()
        {
            m_server.Start(0);
            Environment.SetEnvironmentVariable("GAME_SERVER_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", m_server.Port.ToString());
            // Connect runs after both variables are set, so it uses this server's port.
            Net_ST.I.Connect(false, null);
        }

        public override void Dispose()
        {
            Net_ST.I.Exit();
            m_server.Stop();
            // Clearing the variables keeps later tests from aiming at this stopped server.
            Environment.SetEnvironmentVariable("GAME_SERVER_HOST", null);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", null);
            base.Dispose();
        }

        [Fact]
        public void WithTheServerStoppedACallEndsAtOnceWithAnError()
        {
            // Disconnects and stops the server, then connects again with nothing listening.
            Net_ST.I.Exit();
            m_server.Stop();
            Net_ST.I.Connect(false, null);

            var sender = new ScriptNet();
            var result = new Net_ST.QueueObj();
            Net_ST.I.Call_PrivateValGet(sender, "gem");

            // MoveNext returning false on its first step means the receive coroutine ended without
            // waiting. The result must carry OFFLINE and keep the request text, with the command
            // and key joined by a tab.
            Assert.False(Net_ST.I.Receive_Coroutine(sender, result).MoveNext());
            Assert.False(Net_ST.I.IsConnect());
            Assert.Equal(Net_ST.ERROR_TYPE.OFFLINE, result.IsError);
            Assert.Equal("VALUE_GET\tgem", result.m_msg_sand);
        }
    }
}
