/*
 * Wraps one HttpListener request for routing. It decodes the URL path once, maps the root path to
 * /index.html, and keeps match, pass and currentRoute as mutable state for route-handling code.
 */
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CUDLR {
    public class RequestContext {
    	public HttpListenerContext context;
    	public Match match;
        public bool pass;
        public string path;

       	public int currentRoute;

    	public RequestContext(HttpListenerContext ctx) {
    		context = ctx;
    		match = null;
            pass = false;
            // Percent-escapes are decoded here, so later route matching sees the plain path.
            path = WWW.UnEscapeURL(context.Request.Url.AbsolutePath);
            if (path == "/") {
                path = "/index.html";
            }
            currentRoute = 0;
    	}

        public HttpListenerRequest Request {
    		get { return context.Request; }
    	}
		
    	public HttpListenerResponse Response {
    		get { return context.Response; }
    	}

    }
}
