/*
 * Holds settings for parameter handling and does no processing of its own. It stores two
 * second-based timings, a list of parameter names treated as events, groups of related parameter
 * names, and a list of parameters to record paired with short labels. Defaults arrive in two ways.
 * Each new instance gets the timings and its own copy of the event list from field initializers.
 * The related and recorded lists stay null until assigned, and their getters then return static
 * arrays shared by all instances. Default is one shared instance built from these initial values.
 */
namespace LorraNia
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A plain settings object with public get/set properties and a parameterless constructor, so
    /// it can be filled one property at a time. No property checks its range, so zero or negative
    /// seconds are stored exactly as given.
    /// </summary>
    public class LleapConfig
    {
        /// <summary>
        /// Declared above Default, and that order matters: static initializers run in textual
        /// order, and building Default runs the instance initializer that copies this field into
        /// the first slot of the event list. If Default were declared first, that slot would hold
        /// null.
        /// </summary>
        public static readonly string PauseSimulationParameterName = "Pause Simulation";
        /// <summary>
        /// A single shared instance whose properties have public setters, so an assignment through
        /// Default changes what every other reader of Default sees. Code that needs its own
        /// settings should construct a new LleapConfig, which gets a fresh event array from the
        /// field initializer.
        /// </summary>
        public static readonly LleapConfig Default = new LleapConfig();

        /// <summary>
        /// The attribute only records 10 as the default for tools that read it, such as serializers
        /// that omit values equal to the default; the initializer is what actually sets 10. If the
        /// two drifted apart, say attribute 10 and initializer 20, an explicit 10 could be left out
        /// when written and come back as 20 when read.
        /// </summary>
        [DefaultValue(10)]
        public int UpdateTimerIntervalSeconds { get; set; } = 10;
        /// <summary>
        /// Same pairing as above: 1800 seconds is 30 minutes, and the attribute and the initializer
        /// must stay equal.
        /// </summary>
        [DefaultValue(1800)]
        public int LogErrorOnceExpireSeconds { get; set; } = 1800;

        /// <summary>
        /// Entries above the Options block are plain parameter names. An Options entry may take the
        /// form "source&gt;label", and a label may end in "#OnOff", the type that ManikinService
        /// reads after "#", and entries without '&gt;' are plain names too.
        /// </summary>
        private string[]?    _parametersAsEvents = 
        [
            PauseSimulationParameterName, // This must be the first item.
            "abpAlarmSource",
            "abpOn",
            "abpSensor",
            "accumulatedBloodVolume",
            "agent Alarm On",
            "alarmsOn",
            "alarmsSilenced",
            "Arterial blood sample/main",
            "artificialCompressions",
            "artificialShow12LeadECG",
            "artificialVentilations",
            "Attach 12-lead ECG",
            "Attach 3-lead ECG",
            "Attach capnometer",
            "Attach pulse oximeter",
            "attachNIBCuff",
            "auscultationPresetUpdated",
            "Average compression depth",
            "Average compression rate",
            "Average inflation time",
            "Average no flow time",
            "Average ventilation rate",
            "Average ventilation volume",
            "bagMaskVentilationDirection",
            "bleedingRateHardwareFactor",
            "blinkingFrequenzy",
            "blood tank empty (bool)",
            "Can ventilate, Can't intubate",
            "Can't ventilate, Can't intubate",
            "co2On",
            "compressionDepth",
            "currentPupilSizeLeftDoc",
            "currentPupilSizeRightDoc",
            "cvpOn",
            "cvpSensor",
            "ecg",
            "ECG has changed",
            "ecg2Lead",
            "ecg2Size",
            "ecgCurveSpeed",
            "ecgNoise1Periode",
            "ecgNoise2Periode",
            "ecgOn",
            "ecgSize",
            "ecgType",
            "Enable automatic mode",
            "eyesShutdown",
            "Fast Forward",
            "FrameDescription",
            "Go to Debriefing",
            "Handler Started",
            "Handler Stopped",
            "icpOn",
            "icpSensor",
            "intubationMistakeDetectedByManikin",
            "isInPea",
            "labsDisplayed",
            "Laerdal.Response.Airway.AirFlowBlocked",
            "Laerdal.Response.Airway.DecreasedCervicalMotion",
            "Laerdal.Response.Airway.FBAO",
            "Laerdal.Response.Airway.Laryngospasm",
            "Laerdal.Response.Airway.LungCompliance_Percent",
            "Laerdal.Response.Airway.LungResistanceLeft_Percent",
            "Laerdal.Response.Airway.LungResistanceRight_Percent",
            "Laerdal.Response.Airway.PharyngealObstruction",
            "Laerdal.Response.Airway.PneumothoraxLeftVer2",
            "Laerdal.Response.Airway.PneumothoraxRightVer2",
            "Laerdal.Response.Airway.StomachDistentionVer2",
            "Laerdal.Response.Airway.TongueEdema_Percent",
            "Laerdal.Response.Airway.TongueFallback",
            "Laerdal.Response.Airway.Trismus",
            "Laerdal.Response.Auscultation.Bowel.PresetName",
            "Laerdal.Response.Auscultation.Bowel.Whole",
            "Laerdal.Response.Auscultation.Bowel.WholeVolume_Percent",
            "Laerdal.Response.Auscultation.Heart.Aortic",
            "Laerdal.Response.Auscultation.Heart.AorticVolume_Percent",
            "Laerdal.Response.Auscultation.Heart.Mitral",
            "Laerdal.Response.Auscultation.Heart.MitralVolume_Percent",
            "Laerdal.Response.Auscultation.Heart.PresetName",
            "Laerdal.Response.Auscultation.Heart.Pulmonary",
            "Laerdal.Response.Auscultation.Heart.PulmonaryVolume_Percent",
            "Laerdal.Response.Auscultation.Heart.Tricuspid",
            "Laerdal.Response.Auscultation.Heart.TricuspidVolume_Percent",
            "Laerdal.Response.Auscultation.Heart.Whole",
            "Laerdal.Response.Auscultation.Heart.WholeVolume_Percent",
            "Laerdal.Response.Auscultation.LungLeft.AnteriorLower",
            "Laerdal.Response.Auscultation.LungLeft.AnteriorLowerVolume_Percent",
            "Laerdal.Response.Auscultation.LungLeft.AnteriorUpper",
            "Laerdal.Response.Auscultation.LungLeft.AnteriorUpperVolume_Percent",
            "Laerdal.Response.Auscultation.LungLeft.PosteriorLower",
            "Laerdal.Response.Auscultation.LungLeft.PosteriorLowerVolume_Percent",
            "Laerdal.Response.Auscultation.LungLeft.PosteriorUpper",
            "Laerdal.Response.Auscultation.LungLeft.PosteriorUpperVolume_Percent",
            "Laerdal.Response.Auscultation.LungLeft.PresetName",
            "Laerdal.Response.Auscultation.LungLeft.Whole",
            "Laerdal.Response.Auscultation.LungLeft.WholeVolume_Percent",
            "Laerdal.Response.Auscultation.LungRight.AnteriorLower",
            "Laerdal.Response.Auscultation.LungRight.AnteriorLowerVolume_Percent",
            "Laerdal.Response.Auscultation.LungRight.AnteriorMiddle",
            "Laerdal.Response.Auscultation.LungRight.AnteriorMiddleVolume_Percent",
            "Laerdal.Response.Auscultation.LungRight.AnteriorUpper",
            "Laerdal.Response.Auscultation.LungRight.AnteriorUpperVolume_Percent",
            "Laerdal.Response.Auscultation.LungRight.PosteriorLower",
            "Laerdal.Response.Auscultation.LungRight.PosteriorLowerVolume_Percent",
            "Laerdal.Response.Auscultation.LungRight.PosteriorUpper",
            "Laerdal.Response.Auscultation.LungRight.PosteriorUpperVolume_Percent",
            "Laerdal.Response.Auscultation.LungRight.PresetName",
            "Laerdal.Response.Auscultation.LungRight.Whole",
            "Laerdal.Response.Auscultation.LungRight.WholeVolume_Percent",
            "Laerdal.Response.Bleeding.LowerPortBleedingType",
            "Laerdal.Response.Bleeding.LowerPortRate_Percent",
            "Laerdal.Response.Bleeding.UpperPortBleedingType",
            "Laerdal.Response.Bleeding.UpperPortRate_Percent",
            "Laerdal.Response.BloodPressure.AuscultationGap",
            "Laerdal.Response.BloodPressure.FlatLine",
            "Laerdal.Response.BloodPressure.KorotkoffVolume",
            "Laerdal.Response.Config.BirthingPosition",
            "Laerdal.Response.Config.LowerPortBleeding",
            "Laerdal.Response.Config.UpperPortBleeding",
            "Laerdal.Response.Convulsions.Type",
            "Laerdal.Response.CTG.BV.Pattern",
            "Laerdal.Response.CTG.Combined.Pattern",
            "Laerdal.Response.CTG.FHR.Baseline",
            "Laerdal.Response.CTG.FHR.Pattern",
            "Laerdal.Response.CTG.FHR.Sinusoid",
            "Laerdal.Response.CTG.UA.Duration",
            "Laerdal.Response.CTG.UA.Interval",
            "Laerdal.Response.CTG.UA.Pattern",
            "Laerdal.Response.CVP.FlatLine",
            "Laerdal.Response.Ecg.BasicRhythm",
            "Laerdal.Response.Ecg.ElectricalArtefacts",
            "Laerdal.Response.Ecg.Extrasystole",
            "Laerdal.Response.Ecg.ExtrasystoleFrequency",
            "Laerdal.Response.Ecg.MuscularArtefacts",
            "Laerdal.Response.Ecg.PEA",
            "Laerdal.Response.Ecg.Severity",
            "Laerdal.Response.etCO2.ExpirationSlope_Percent",
            "Laerdal.Response.etCO2.FlatLine",
            "Laerdal.Response.etCO2.InspirationSlope_Percent",
            "Laerdal.Response.Eyes.BlinkRate",
            "Laerdal.Response.Eyes.EyelidStatus",
            "Laerdal.Response.Eyes.LightSensitivity",
            "Laerdal.Response.Eyes.PupilSizeLeft",
            "Laerdal.Response.Eyes.PupilSizeRight",
            "Laerdal.Response.Fontanelle.IsFull",
            "Laerdal.Response.MuscleTone.Type",
            "Laerdal.Response.Pacing.Enabled",
            "Laerdal.Response.PAP.FlatLine",
            "Laerdal.Response.Pregnant.BoggyUterus",
            "Laerdal.Response.Pregnant.ContinuousPushing",
            "Laerdal.Response.Pregnant.ContractionPhase",
            "Laerdal.Response.Pregnant.DeliverInXContractions",
            "Laerdal.Response.Pregnant.ForceFinalPush",
            "Laerdal.Response.Pregnant.IsDelivering",
            "Laerdal.Response.Pregnant.PauseDelivering",
            "Laerdal.Response.Pregnant.ShoulderDystociaResolved",
            "Laerdal.Response.Pregnant.UterusPressure_Percent",
            "Laerdal.Response.PTC",
            "Laerdal.Response.Pulses.Central",
            "Laerdal.Response.Pulses.EnablePulseRules",
            "Laerdal.Response.Pulses.Femoral",
            "Laerdal.Response.Pulses.LeftArm",
            "Laerdal.Response.Pulses.LeftFoot",
            "Laerdal.Response.Pulses.LeftHand",
            "Laerdal.Response.Pulses.LeftLeg",
            "Laerdal.Response.Pulses.Neck",
            "Laerdal.Response.Pulses.RightArm",
            "Laerdal.Response.Pulses.RightFoot",
            "Laerdal.Response.Pulses.RightHand",
            "Laerdal.Response.Pulses.RightLeg",
            "Laerdal.Response.Pulses.Silence",
            "Laerdal.Response.Respiration.BreathingPattern",
            "Laerdal.Response.Respiration.ChestRise",
            "Laerdal.Response.Respiration.CO2Exhalation",
            "Laerdal.Response.Scenario.Pause",
            "Laerdal.Response.Scenario.Stop",
            "Laerdal.Response.Secretions.Ears",
            "Laerdal.Response.Secretions.Eyes",
            "Laerdal.Response.Secretions.Froth",
            "Laerdal.Response.Secretions.Mouth",
            "Laerdal.Response.Secretions.Nose",
            "Laerdal.Response.Secretions.Sweat",
            "Laerdal.Response.Secretions.Urine",
            "Laerdal.Response.SeizureIntensity_Percent",
            "Laerdal.Response.Shock.Threshold_Joule",
            "Laerdal.Response.TOF.Count",
            "Laerdal.Response.TOF.Percent",
            "Laerdal.Response.TorsoMotion_Percent",
            "lead12MonitorChange",
            "lightInEyes",
            "Log Reset All",
            "Lumbar puncture/main",
            "MeasuredBloodFlow",
            "monitorAbpFlatline",
            "monitorAbpZeroing",
            "monitorCo2Flatline",
            "monitorCvpFlatline",
            "monitorCvpZeroing",
            "monitorPapFlatline",
            "monitorPapZeroing",
            "Mute",
            "n2o On",
            "n2oAlarmOn",
            "nbpAlarmSource",
            "nbpAutoModus",
            "nbpEndMeasuring",
            "nbpMeasuringCompleted",
            "nbpOn",
            "nbpRepetitionTime",
            "nbpStat",
            "o2 AlarmOn",
            "o2 On",
            "orderMedia",
            "orderXray",
            "otherfileDisplayed",
            "papAlarmSource",
            "papLowerScale",
            "papOn",
            "papSensor",
            "papUpperScale",
            "Patient monitor SpO2 sensor connected/variable",
            "phAlarmOn",
            "phOn",
            "pulseOn",
            "PulseOximeter",
            "pulseSourceDesired",
            "qrsVolume",
            "reducedPapillaeSpeedMode",
            "Reset All",
            "resetOpenEyes",
            "resume",
            "rrApneaTime",
            "rrOn",
            "rrShowMode",
            "Scenario Started",
            "secretionEars",
            "secretionEyes",
            "secretionFroth",
            "secretionMouth",
            "secretionNose",
            "secretionSweat",
            "Selected ECG display lead/MonManager",
            "Session Ready For Start",
            "soundAorticHeart",
            "soundBowel",
            "soundLeftLowerLobeAnteriorLungs",
            "soundLeftLowerLobePosteriorLungs",
            "soundLeftUpperLobeAnteriorLungs",
            "soundLeftUpperLobePosteriorLungs",
            "soundMitralHeart",
            "soundPulmonaryHeart",
            "soundRightLowerLobeAnteriorLungs",
            "soundRightLowerLobePosteriorLungs",
            "soundRightMiddleLobeAnteriorLungs",
            "soundRightUpperLobeAnteriorLungs",
            "soundRightUpperLobePosteriorLungs",
            "soundTricuspidHeart",
            "soundVolumeAorticHeart",
            "soundVolumeBowel",
            "soundVolumeLeftLowerLobeAnteriorLungs",
            "soundVolumeLeftLowerLobePosteriorLungs",
            "soundVolumeLeftUpperLobeAnteriorLungs",
            "soundVolumeLeftUpperLobePosteriorLungs",
            "soundVolumeMitralHeart",
            "soundVolumePulmonaryHeart",
            "soundVolumeRightLowerLobeAnteriorLungs",
            "soundVolumeRightLowerLobePosteriorLungs",
            "soundVolumeRightMiddleLobeAnteriorLungs",
            "soundVolumeRightUpperLobeAnteriorLungs",
            "soundVolumeRightUpperLobePosteriorLungs",
            "soundVolumeTricuspidHeart",
            "SpO2 probe attached",
            "spo2On",
            "spo2ToneModulation",
            "Start Simulation",
            "Started Simulation",
            "status",
            "Stomach inflation/main",
            "svesFrequency",
            "tbloodAlarmOn",
            "tbloodOn",
            "tofAutoModus",
            "tofMeasuring",
            "tofOn",
            "tofRepetitionTime",
            "tongueAirwayBlocking",
            "tperiAlarmOn",
            "tperiOn",
            "urineFlowType",
            "Venous blood sample/main",
            "VlungLeft",
            "VlungRight",
            "wpMeasurement",
            "xrayDisplayed",

            // Options
            "airwayDecreasedCervicalRangeOfMotion>DecrCROM#OnOff",
            "airwayLaryngospasm>Laryngospasm#OnOff",
            "airwayLeftLungDecreasedCompliance>LtLungCompl#OnOff",
            "airwayLeftLungResistance>LtLungResist#OnOff",
            "airwayObstructionUpper>AirwayObstr#OnOff",
            "airwayPharyngealObstruction>PharyngEdema#OnOff",
            "airwayResistance>Bilat Lung Resist#OnOff",
            "airwayRightLungDecreasedCompliance>RtLungCompl#OnOff",
            "airwayRightLungResistance>RtLungResist#OnOff",
            "airwayStomachDecompression>StomachDecompr#OnOff",
            "airwayTongueEdema>TongueEdema#OnOff",
            "airwayTrismus>Trismus#OnOff",
            "capillaryPACO2>capPaCO2",
            "capillaryPAO2>capPaO2",
            "doubleVesProbability",
            "ecgNoise1Procent>ECG Noise 1 %",
            "ecgNoise2Procent>ECG Noise 2 %",
            "patientAge",
            "pneumothoraxLeft>LtPneumo#OnOff",
            "pneumothoraxRight>RtPneumo#OnOff",
            "weight>Wt."
        ];

        /// <summary>
        /// Returns the live array, not a copy, so changing an element through the getter changes
        /// this instance's list. Assigning a new array replaces the whole list, so adding names
        /// means copying the current entries, keeping the pause name first, and appending to that
        /// copy.
        /// </summary>
        public string[] ParametersAsEvents
        {
            // The null-forgiving operator rests on the setter below. The field starts with an
            // array, and no code in this class stores null into it, so this getter never returns
            // null.
            get => _parametersAsEvents!;
            set
            {
                // A null assignment is ignored and the previous list stays, unlike
                // RelatedParameters and ParametersToRecord, where null brings back the defaults.
                // So a deserializer that writes null here leaves the built-in list in place. An
                // empty array is not null and is stored, leaving no event names at all.
                if (value != null) _parametersAsEvents = value;
            }
        }

        /// <summary>
        /// Both stay null until their setters assign a value, and null means the getter returns the
        /// matching static default, so neither field needs an initializer.
        /// </summary>
        private string[][]? _relatedParameters;
        private string[]? _parametersToRecord;

        /// <summary>
        /// Each inner array is one group of names. The names reappear as the text before '&gt;' in
        /// ParametersToRecordDefault; for example SAP, DAP and MAP there are paired with abpsys,
        /// abpdia and abpmean.
        /// </summary>
        private static readonly string[][] RelatedParametersDefault =
        [
            ["SAP", "DAP", "MAP"],
            ["override SAP", "override DAP", "override MAP"],
            ["SAP", "DAP", "MAP"],
            ["override SAP", "override DAP", "override MAP"],
            ["PAPSystolic", "PAPDiastolic", "PAPMean"],
            ["override PAPDiastolic", "override PAPSystolic", "override PAPMean"]
        ];
        /// <summary>
        /// Unlike ParametersAsEvents, the default here is one static array shared by every instance
        /// that has not set its own. Changing an inner element through the getter therefore changes
        /// the default for all of them.
        /// </summary>
        public string[][] RelatedParameters
        {
            // Null-coalescing fallback: a fresh instance, or one whose property was set back to
            // null, returns RelatedParametersDefault.
            get => _relatedParameters ?? RelatedParametersDefault;
            // Stores any value as given. Null brings the default back on the next read, and an
            // empty array is kept and returned empty.
            set => _relatedParameters = value;
        }

        /// <summary>
        /// Entries use the same source&gt;label form as the Options block of the event list. For
        /// example, "heartRate&gt;Hr" pairs the name heartRate with Hr, while "pH" has no '&gt;'
        /// and stands alone. Names prefixed with "override " sit beside their plain form, as
        /// "SAP&gt;abpsys" and "override SAP&gt;abpsysover" show.
        /// </summary>
        private static readonly string[] ParametersToRecordDefault = 
        [
            "SAP>abpsys",
            "override SAP>abpsysover",
            "DAP>abpdia",
            "override DAP>abpdiaover",
            "MAP>abpmean",
            "override MAP>abpmeanover",
            "PAPSystolic>papsys",
            "override PAPSystolic>papsysover",
            "PAPDiastolic>papdia",
            "override PAPDiastolic>papdiaover",
            "PAPMean>papmean",
            "override PAPMean>papmeanover",
            "RVPDiastolic>RVPDiast",
            "RVPSystolic>RVPSyst",
            "heartRate>Hr",
            "peripheralTemperature>TEMP",
            "temperature>TBlood",
            "FeEndCO2>CO2",
            "pH",
            "Laerdal.Response.etCO2.Value_mmHg>etCO2",
            "Laerdal.Response.inCO2.Value_mmHg>inCO2",
            "CarbonMonoxide>EtCO",
            "CardiacOutput>CO",
            "CVP>CVP",
            "etAnaesthetic>etAnesth",
            "etDesflurane>etDesfl",
            "etEnflurane>etEnfl",
            "etHalothane>etHal",
            "etIsoflurane>etIso",
            "etN2O>etN2O",
            "etO2>etO2",
            "etSevoflurane>etSevo",
            "fiAnaesthetic>fiAnesth",
            "FiCO2>fiCO2",
            "fiDesflurane>fiDesfl",
            "fiEnflurane>fiEnfl",
            "fiHalothane>fiHal",
            "fiIsoflurane>fiIso",
            "fiN2O>fiN2O",
            "fiO2>fiO2",
            "fiSevoflurane>fiSevo",
            "Hematocrit>Hct",
            "ICP>ICP",
            "PACO2>PACO2",
            "PAO2>PAO2",
            "PCWP>PCWP",
            "peripheralPulse>periPulse",
            "PMM HeartRate>PMMHR",
            "RespiratoryRate>RR",
            "SaO2>SaO2",
            "tofRatio>TOFratio"
        ];
        /// <summary>
        /// Same null-fallback and sharing rules as RelatedParameters: when unset or null, it
        /// returns the static default array, which every such instance shares.
        /// </summary>
        public string[] ParametersToRecord
        {
            get => _parametersToRecord ?? ParametersToRecordDefault;
            // Assigning replaces the whole list rather than adding to it, so supplying a single
            // entry drops every default entry.
            set => _parametersToRecord = value;
        }
    }
}
