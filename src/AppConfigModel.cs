/*
 * This is the shape the configuration JSON is deserialized into. Callers build request URLs by
 * plain string concatenation of BaseUrl and an Endpoints value, so any separating slash must come
 * from the configured strings themselves.
 */
using Newtonsoft.Json;

public class AppConfigModel
{
    public string BaseUrl { get; set; }
    public string ForumUrl { get; set; }
    
    public EndpointsConfig Endpoints { get; set; }
    
    public OtherConfig Other { get; set; }
    
    public class EndpointsConfig
    {
        public string Auth { get; set; }
        public string News { get; set; }
        public string PatchNotes { get; set; }
        public string Filesizes { get; set; }
        
        public string Toolsizes { get; set; }
        public string LauncherUpdate { get; set; }
    }

    public class OtherConfig
    {
        public string ClientName { get; set; }
    }
}
