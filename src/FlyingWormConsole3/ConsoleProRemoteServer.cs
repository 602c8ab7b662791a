/*
 * This component keeps port and NAT-punch settings, but its Awake only logs that the remote server
 * is disabled and starts no listener.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using CUDLR;

namespace FlyingWormConsole3
{
    public class ConsoleProRemoteServer : MonoBehaviour
    {
        public bool useNATPunch = false;
        public int port = 51000;
        
        public void Awake()
        {
            Debug.Log("Console Pro Remote Server is disabled in release mode, please use a Development build or define DEBUG to use it");
        }
    }
}
