namespace Unity_Lite_Service
{
    public class NetworkInfoStructure
    {
        public string localIP { get; set; }
        public string externalIP {get; set;}
    }

    public class UnitInfoStructure
    {

        public string pcname {get;set;}
        public string PCName()
        {
            return this.pcname;
        }//pcname

        public int unitId { get; set; }
        public string displayName { get; set; }
        public string displayType { get; set; }
        public string displayManufacturer { get; set; }
        public string location { get; set; }
        public string zone { get; set; }
        public bool active { get; set; }
        public string cam { get; set; }
        public double displayBrightnessCurrent { get; set; }
        public double displayBrightnessMax { get; set; }
        public double displayBrightnessMin { get; set; }
        public bool displayBrightnessEnabled { get; set; }
        public int displayBrightnessSunrisePreMin { get; set; }
        public int displayBrightnessSunrisePostMin { get; set; }
        public int displayBrightnessSunsetPreMin { get; set; }
        public int displayBrightnessSunsetPostMin { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }

    }
}
