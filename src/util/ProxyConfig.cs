namespace IXSALIA.util
{
    /// <summary>
    /// The network proxy the login goes through; Type is a TProxyConfig.TProxy.ProxyType name,
    /// e.g. "_PROXY_HTTPS_". Kept as JSON in app.db (AppDB.PROP_KEY_PROXY_CONFIG).
    /// </summary>
    public class ProxyConfig
    {
        public bool Enable { get; set; }

        public string Type { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
