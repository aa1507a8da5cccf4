/*
 * Plain data classes that nest into one tree: TroubleshooterJson holds Versions, each Version
 * holds Issues, each Issue holds Combinations, and each Combination pairs one Detection with a
 * list of Solutions. Every property only reads or writes its own backing field, with no
 * validation, copying or constructor logic. As a result, every reference and list starts out null,
 * every bool starts false, and code walking the tree must check each level before going deeper.
 */
using System;
using System.Collections.Generic;
namespace BrilaLix.renviNo.Troubleshooter
{
    /// <summary>
    /// Each field is independent: nothing checks that related values, such as a source directory
    /// and its relative path, are set together, and any field left unset stays null.
    /// </summary>
    public class Solution
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private string _type;

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Defaults to false, so a Solution reads as not cloud-sourced unless this is set
        /// explicitly.
        /// </summary>
        private bool _isSourceCloud;

        public bool IsSourceCloud
        {
            get { return _isSourceCloud; }
            set { _isSourceCloud = value; }
        }

        private string _srcDir;

        public string SourceDir
        {
            get { return _srcDir; }
            set { _srcDir = value; }
        }

        private string _srcRelPath;

        public string SourceRelativePath
        {
            get { return _srcRelPath; }
            set { _srcRelPath = value; }
        }

        private string _destDir;

        public string DestinationDir
        {
            get { return _destDir; }
            set { _destDir = value; }
        }

        private string _destRelPath;

        public string DestinationRelativePath
        {
            get { return _destRelPath; }
            set { _destRelPath = value; }
        }

        private string _cloudUrl;

        public string CloudUrl
        {
            get { return _cloudUrl; }
            set { _cloudUrl = value; }
        }

        private string _argument;

        public string Argument
        {
            get { return _argument; }
            set { _argument = value; }
        }

        private string _messageTag;

        public string MessageTag
        {
            get { return _messageTag; }
            set { _messageTag = value; }
        }

        private string _exeDir;

        public string ExecuteDir
        {
            get { return _exeDir; }
            set { _exeDir = value; }
        }

        private string _relPath;

        public string RelativePath
        {
            get { return _relPath; }
            set { _relPath = value; }
        }

        private string _method;

        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }

        private string _retType;

        public string ReturnType
        {
            get { return _retType; }
            set { _retType = value; }
        }

        private string _retVal;

        public string ReturnValue
        {
            get { return _retVal; }
            set { _retVal = value; }
        }
    }
    /// <summary>
    /// Links one Detection to the Solutions that go with it; Solutions stays null rather than empty
    /// until a list is assigned.
    /// </summary>
    public class Combination
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private Detection _detection;

        public Detection Detection
        {
            get { return _detection; }
            set { _detection = value; }
        }

        private List<Solution> _solutions;

        public List<Solution> Solutions
        {
            get { return _solutions; }
            set { _solutions = value; }
        }
    }
    public class Issue
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Defaults to false when never assigned.
        /// </summary>
        private bool _checkIfBrilaLixRunning;

        public bool CheckIfBrilaLixRunning
        {
            get { return _checkIfBrilaLixRunning; }
            set { _checkIfBrilaLixRunning = value; }
        }

        /// <summary>
        /// Null until assigned, so an Issue with no combinations may hold null instead of an empty
        /// list.
        /// </summary>
        private List<Combination> _combinations;

        public List<Combination> Combinations
        {
            get { return _combinations; }
            set { _combinations = value; }
        }
    }
    /// <summary>
    /// Only wraps a list; the property named Issue, though singular, returns the whole list of
    /// Issue objects.
    /// </summary>
    public class Issues
    {
        private List<Issue> _issue;
        public List<Issue> Issue
        {
            get { return _issue; }
            set { _issue = value; }
        }
    }

    /// <summary>
    /// Version has its own Value string next to a nested Issues wrapper, which is null until set.
    /// </summary>
    public class Version
    {
        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        private Issues _issues;
        public Issues Issues
        {
            get { return _issues; }
            set { _issues = value; }
        }
    }

    public class Versions
    {
        /// <summary>
        /// Like Issues.Issue, the singular-named Version property holds the full list and starts
        /// null.
        /// </summary>
        private List<Version> _version;
        public List<Version> Version
        {
            get { return _version; }
            set { _version = value; }
        }
    }

    /// <summary>
    /// Root of the tree; reaching any Solution means passing Versions, Version, Issues, Issue,
    /// Combinations and Solutions, any of which may be null.
    /// </summary>
    public class TroubleshooterJson
    {
        private Versions _versions;
        public Versions Versions
        {
            get { return _versions; }
            set { _versions = value; }
        }
    }
}
