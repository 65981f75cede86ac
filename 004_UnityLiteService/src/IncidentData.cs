namespace Unity_Lite_Service
{
    public class IncidentData
    {
        [System.Xml.Serialization.XmlRootAttribute(ElementName = "incident")]
        public class Incident
        {

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "status")]
            public string Status { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "occurred_on_utc")]
            public System.DateTime OccurredOnUtc { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "problem_description")]
            public string ProblemDescription { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id")]
            public string Id { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "type")]
            public string Type { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "target_resource_id")]
            public string TargetResourceId { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "resource_id")]
            public string ResourceId { get; set; }
        }

        [System.Xml.Serialization.XmlRootAttribute(ElementName = "incidents")]
        public class Incidents
        {

            [System.Xml.Serialization.XmlElementAttribute(ElementName = "incident")]
            public System.Collections.Generic.List<Incident> Incident { get; set; }
        }

        [System.Xml.Serialization.XmlRootAttribute(ElementName = "rc")]
        public class CurrentIncidents
        {

            [System.Xml.Serialization.XmlElementAttribute(ElementName = "incidents")]
            public Incidents Incidents { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "version")]
            public int Version { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "status")]
            public int Status { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "action")]
            public string Action { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id")]
            public int Id { get; set; }
        }
    }
}
