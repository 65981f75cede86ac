namespace Unity_Lite_Service
{
    public class CurrentlyPlaying
    {

        [System.Xml.Serialization.XmlRootAttribute(ElementName = "ad_copy")]
        public class AdCopy
        {

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "feeds")]
            public string Feeds { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "flash_parameters")]
            public string FlashParameters { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "original_filename")]
            public string OriginalFilename { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id")]
            public string Id { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "name")]
            public string Name { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "mime")]
            public string Mime { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "attributes")]
            public string Attributes { get; set; }
        }

        [System.Xml.Serialization.XmlRootAttribute(ElementName = "bundle")]
        public class Bundle
        {

            [System.Xml.Serialization.XmlElementAttribute(ElementName = "ad_copy")]
            public AdCopy Ad_Copy { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "category_id")]
            public string CategoryId { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "position")]
            public string Position { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "not_conditions")]
            public string NotConditions { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "end_date")]
            public string EndDate { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "secondary_category_ids")]
            public string SecondaryCategoryIds { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "allow_custom_duration")]
            public string AllowCustomDuration { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id")]
            public string Id { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "full_screen")]
            public string FullScreen { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "name")]
            public string Name { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "and_conditions")]
            public string AndConditions { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "or_conditions")]
            public string OrConditions { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "loop_category_id")]
            public string LoopCategoryId { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "loop_weight")]
            public string LoopWeight { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "max_duration_msec")]
            public string MaxDurationMsec { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "trigger_category_id")]
            public string TriggerCategoryId { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "attributes")]
            public string Attributes { get; set; }
        }

        [System.Xml.Serialization.XmlRootAttribute(ElementName = "current_item")]
        public class CurrentItem
        {

            [System.Xml.Serialization.XmlElementAttribute(ElementName = "bundle")]
            public Bundle Bundle { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "remaining_ms")]
            public int RemainingMs { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "slot_duration_ms")]
            public string SlotDurationMs { get; set; }
        }

        [System.Xml.Serialization.XmlRootAttribute(ElementName = "frame")]
        public class Frame
        {

            [System.Xml.Serialization.XmlElementAttribute(ElementName = "current_item")]
            public CurrentItem Current_Item { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "loop_policy_id")]
            public string LoopPolicyId { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "z")]
            public string Z { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id")]
            public string Id { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "geometry_type")]
            public string GeometryType { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "day_part_id")]
            public string DayPartId { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "name")]
            public string Name { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "y")]
            public string Y { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "height")]
            public string Height { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "width")]
            public string Width { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "x")]
            public string X { get; set; }
        }

        [System.Xml.Serialization.XmlRootAttribute(ElementName = "rc")]
        public class Playing
        {

            [System.Xml.Serialization.XmlElementAttribute(ElementName = "frame")]
            public System.Collections.Generic.List<Frame> Frame { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "action")]
            public string Action { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "status")]
            public string Status { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id")]
            public string Id { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "version")]
            public string Version { get; set; }
        }
    }
}
