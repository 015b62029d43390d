/*
 * Answers session-manager calls from in-memory sample data, with no network calls. The constructor
 * fills a user list, a list of page entities and dictionaries keyed by page URL or form ID, and
 * the lookup methods wrap what they find in UniversalModel objects. GetUser and Logout drive
 * CurrentUser, whose setter and the PreviousUserID setter broadcast changes through
 * MessagingCenter. The async page and form loaders add Task.Delay pauses, error replies and URL
 * remaps for test URLs, and the redirect methods call the page loaders in a bounded loop.
 * CreateAccount and AssignCustomersAsync can add to the user and customer lists, while AppName,
 * AppID and Home are static and so shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelnoTra.Helpers;
using PelnoTra.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.Managers
{
    /// <summary>
    /// MockSessionManager stands in for the real session manager, logging in test users and serving fixed sample models
    /// instead of sending API calls to the web portal.
    /// </summary>
    public class MockSessionManager : ISessionManager
    {

        /// <summary>
        /// These backing fields are static, so every instance shares AppName, AppID and Home. A
        /// setter call on one instance is seen by all of them.
        /// </summary>
        static string _appName = null;
        /// <summary>
        /// AppName stays null until SetAppName runs on some instance, because the static field
        /// starts as null and SetAppName is the only place in the class that assigns it.
        /// </summary>
        public string AppName { get { return _appName; } }
        /// <summary>
        /// Holds AppID for all instances; it reads as null until SetAppID is called.
        /// </summary>
        static string _appID = null;
        public string AppID { get { return _appID; } }
        /// <summary>
        /// Unlike _appName and _appID, _home is public, so code outside the class can change Home
        /// directly without going through SetHome.
        /// </summary>
        public static string _home = null;
        public string Home { get { return _home; } }
        /// <summary>
        /// HomeFull requires a logged-in user, because it reads CurrentUser.ID. For example, Home
        /// "home.php" with user 1 gives "home.php?userID=1".
        /// </summary>
        public string HomeFull { get { return this.Home + "?userID=" + this.CurrentUser.ID; } }
        /// <summary>
        /// The setters store whatever they are given, null or empty included, with no checks, and
        /// the last call from any instance wins.
        /// </summary>
        public void SetAppName(string newAppName) { _appName = newAppName; }
        public void SetAppID(string newAppID) { _appID = newAppID; }
        public void SetHome(string newHome) { _home = newHome; }

        /// <summary>
        /// Local private storage for the userID associated with the previously logged-in user.
        /// </summary>
        private int _previousUserID = 0;
 
        /// <summary>
        /// Get the userID associated with the previously logged-in user, or null. The setter sends a message to assemblies which have subscribed
        /// to the PrevUserChangedMessage message type, so that they can take appropriate action based on this change.
        /// </summary>
        public int? PreviousUserID
        {
            // Reading never consults Settings; the value is only what this instance last stored,
            // through the setter or through a login.
            get
            {
                // Zero is stored to mean "no previous user", so an actual user ID of 0 would read
                // back as null.
                if (_previousUserID == 0) { return null; }
                else { return _previousUserID; }
            }
            // Assigning null and assigning 0 both store 0, so either one reads back as null.
            set
            {
                // The int cast runs only for a non-null value, so it cannot throw here.
                if (value == null) {  _previousUserID = 0; }
                else { _previousUserID = (int)value; }
                // The message is sent on every set, including when the value has not changed. Its
                // payload comes from Settings, not from the value just stored.
                MessagingCenter.Send(new PrevUserChangedMessage(Settings.PreviousUserID), "PrevUserChangedMessage");
            }
        }

        /// <summary>
        /// Local private storage for the currently logged-in user.
        /// </summary>
        private User _currentUser = null;

        /// <summary>
        /// Get the currently logged-in user, or null. The setter sends a message to assemblies which have subscribed
        /// to the UserChangedMessage message type, so that they can take appropriate action based on this change.
        /// </summary>
        public User CurrentUser
        {
            // CurrentUser is null until a GetUser call succeeds and again after Logout; HomeFull
            // and both redirect methods read it.
            get { return _currentUser; }
            // Within this class only GetUser and Logout assign it, so a login or logout is the
            // only way the UserChangedMessage is sent.
            private set
            {
                // The field is stored before any message goes out, so a subscriber that reads
                // CurrentUser sees the new user, though the message payload itself comes from
                // Settings.LoggedInUser rather than from value.
                _currentUser = value;
                // Subscribers are notified before PreviousUserID is updated, so during the
                // UserChangedMessage they still see the old previous user.
                MessagingCenter.Send(new UserChangedMessage(Settings.LoggedInUser), "UserChangedMessage");
                // Only a non-null login updates PreviousUserID, which also sends
                // PrevUserChangedMessage. A single login therefore sends two messages.
                if (value != null) { PreviousUserID = (int?)_currentUser.ID; }
            }
        }

        /// <summary>
        /// Sample accounts searched by GetUser, ResetPassword and CreateAccount; CreateAccount
        /// appends to it, so new accounts last only for the lifetime of this instance.
        /// </summary>
        List<User> users;
        /// <summary>
        /// Page lists that both page loaders search by exact URL with SingleOrDefault.
        /// </summary>
        List<DynamicPageEntity> dynamicPageEntities; 
        /// <summary>
        /// Form headers keyed by page URL; the Form ID then selects the element list in
        /// formElements, for example "exampleForm1.php" gives ID 6 and the six-keyed elements.
        /// </summary>
        Dictionary<string, Form> forms;
        /// <summary>
        /// Service log types keyed by URL but searched by ID in GetServiceLogType and
        /// GetEmptyServiceLog.
        /// </summary>
        Dictionary<string, ServiceLogType> serviceLogTypes;
        /// <summary>
        /// A new and an existing sample log, each found only through a page lookup on its exact URL
        /// key.
        /// </summary>
        Dictionary<string, ServiceLog> serviceLogs;
        /// <summary>
        /// Resources keyed by URL, filled into UniversalModel.Resource by the page loaders.
        /// </summary>
        Dictionary<string, ResourceModel> resources;
        /// <summary>
        /// Equipment tags keyed by URL, filled into UniversalModel.EquipmentTag by the page
        /// loaders.
        /// </summary>
        Dictionary<string, EquipmentTag> equipmentTags;
        /// <summary>
        /// Task models keyed by URL, filled into UniversalModel.TaskModel by the page loaders.
        /// </summary>
        Dictionary<string, TaskModel> taskModels;
        /// <summary>
        /// Task type choices returned by GetAllTaskTypes and GetAllTaskTypesAsync.
        /// </summary>
        Dictionary<string, NotchValue> taskTypes;
        /// <summary>
        /// Task result choices returned by GetAllTaskResults and GetAllTaskResultsAsync.
        /// </summary>
        Dictionary<string, NotchValue> taskResults;
        /// <summary>
        /// Element lists keyed by Form ID, read by both GetAllFormElements methods.
        /// </summary>
        Dictionary<long, ObservableCollection<FormElement>> formElements;


        /// <summary>
        /// Builds every sample collection afresh for each instance, so two instances do not share
        /// users, pages, forms or customers, unlike the static AppName, AppID and Home.
        /// </summary>
        public MockSessionManager()
        {
            // Sample login accounts. GetUser matches them by Username only, so the IDs here do not
            // identify an account.
            this.users = new List<User> {
                    new User { ID = 1, Username = "unittest@demo.example", SecurityLevel = 3},
                    new User { ID = 1, Username = "tester@demo.example", SecurityLevel = 3}
                };
                   
            // Each entry's URL is the key GetPageEntity and GetPageEntityAsync search for. The
            // entity URLs inside each group are the URLs requested next.
            this.dynamicPageEntities = new List<DynamicPageEntity> {
                new DynamicPageEntity("First page") {
                    // The "?userID=1" suffix is part of the key, and the list-refresh test remaps
                    // to this exact string.
                    URL = "getCheckPageEntities.php?userID=1",
                    AllGroupContainers = new List<DynamicEntityGroupContainer> {
                        new DynamicEntityGroupContainer { 
                            // Container titles are the section headings of the first page; the
                            // five items in this section use URLs keyed in forms, from
                            // "labelCells.php" with ID 1 through "imageCells.php" with ID 5.
                            Title = "Form page tests", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    // labelCells.php opens form 1, whose elements are the text
                                    // fields stored under key 1 in formElements.
                                    MajorName = "Label cells",
                                    URL = "labelCells.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Binary cells",
                                    URL = "binaryCells.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Text input cells",
                                    URL = "textInputCells.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Advanced input cells",
                                    URL = "advancedInputCells.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Image cells",
                                    URL = "imageCells.php"
                                }
                            }
                        },
                        new DynamicEntityGroupContainer { 
                            Title = "Examples", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    // selectFormExamplePage.php is also the URL of another page
                                    // entity below, so it loads a further page list;
                                    // exampleForm1.php and exampleForm2.php load forms 6 and 7,
                                    // and the remaining example URLs each match one of the other
                                    // sample page lists.
                                    MajorName = "Example Navigation",
                                    URL = "selectFormExamplePage.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Example form #1",
                                    URL = "exampleForm1.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Example form #2",
                                    URL = "exampleForm2.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Example service log list",
                                    URL = "selectServiceLogExamplePage.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Example task list",
                                    URL = "selectTaskExamplePage.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Example service schedule list",
                                    URL = "selectServiceScheduleExamplePage.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Example specification list",
                                    URL = "selectSpecificationExamplePage.php"
                                },
                            }
                        },
                        new DynamicEntityGroupContainer { 
                            Title = "Async loading cases", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    // These URLs are handled specially in GetPageEntityAsync, with
                                    // delays, errors or remapping to other sample data.
                                    MajorName = "Resource refresh error",
                                    URL = "getResourceRefreshError.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Equipment tag refresh error",
                                    URL = "getEquipmentTagRefreshError.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Resource refresh loads tag",
                                    URL = "getResourceRefreshLoadsTag.php"
                                },
                                new DynamicEntity {
                                    MajorName = "Equipment tag refresh loads new list",
                                    URL = "getEquipmentTagRefreshLoadsNewList.php"
                                },
                                new DynamicEntity {
                                    MajorName = "List refresh loads new list",
                                    URL = "getListRefreshLoadsNewList.php"
                                },
                            }
                        },
                        new DynamicEntityGroupContainer { 
                            Title = "Page navigation", 
                            AllGroupItems = new DynamicEntityGroup {

                            }
                        },
                        new DynamicEntityGroupContainer { 
                            Title = "Slow response", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    // GetPageEntity remaps this URL to "labelCells.php", so it
                                    // opens form ID 1.
                                    MajorName = "Loading object changes",
                                    URL = "loadedObjectChanges.php"
                                },

                            }
                        },
                    }
                },
                new DynamicPageEntity("Select Form") {
                    URL = "selectFormExamplePage.php",
                    AllGroupContainers = new List<DynamicEntityGroupContainer>{
                        new DynamicEntityGroupContainer { 
                            // None of the entities on this page sets a URL; each carries only a
                            // MajorName and a MinorName.
                            Title = "Free forms", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    MajorName = "Hazard Identification Form",
                                    MinorName = "Step back 5 paces, spend 5 minutes planning.",
                                },
                                new DynamicEntity {
                                    MajorName = "Light Vehicle Check Sheet",
                                    MinorName = "General-purpose inspection items for your car or ute.",
                                }
                            }
                        },
                        new DynamicEntityGroupContainer { 
                            Title = "Demonstration forms", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    // The five demonstration entries share one MinorName text and
                                    // differ only in MajorName.
                                    MajorName = "Excavator Pre-Start Check",
                                    MinorName = @"PelnoTra demonstration form.",
                                },
                                new DynamicEntity {
                                    MajorName = "Heavy Truck Weekly Check",
                                    MinorName = @"PelnoTra demonstration form.",
                                },
                                new DynamicEntity {
                                    MajorName = "Mobile Crane Daily/Weekly Check",
                                    MinorName = @"PelnoTra demonstration form.",
                                },
                                new DynamicEntity {
                                    MajorName = "Toolbox Meeting",
                                    MinorName = @"PelnoTra demonstration form.",
                                },
                                new DynamicEntity {
                                    MajorName = "Tractor Pre-Start Check",
                                    MinorName = @"PelnoTra demonstration form.",
                                }
                            }
                        }
                    }
                },
                new DynamicPageEntity("Select service schedule") {
                    URL = "selectServiceScheduleExamplePage.php",
                    Info = "Toyota Ipsum Car [FYZ497]",
                    AllGroupContainers = new List<DynamicEntityGroupContainer>{
                        new DynamicEntityGroupContainer { 
                            // Each schedule entry fills MajorName, MinorName, DetailText,
                            // RightText and LeftIcon, with RightText holding a short status word
                            // and LeftIcon an image location.
                            Title = "Service schedules", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    MajorName = "10,000 km service",
                                    MinorName = @"Latest reading: 129,494 km",
                                    DetailText = @"Next service due: 133,394 km",
                                    RightText = @"OK",
                                    LeftIcon = "https://portal.company.example/images/lamps/green.png",
                                },
                                new DynamicEntity {
                                    MajorName = "Monthly inspection",
                                    MinorName = @"Date inspected: 11/08/2018",
                                    DetailText = @"61 days ago",
                                    RightText = @"Not received",
                                    LeftIcon = "https://portal.company.example/images/lamps/yellow.png",
                                },
                                new DynamicEntity {
                                    MajorName = "Registration",
                                    MinorName = @"Valid from 14/09/2018",
                                    DetailText = @"Valid until: 13/09/2019",
                                    RightText = @"Valid",
                                    LeftIcon = "https://portal.company.example/images/lamps/green.png",
                                },
                                new DynamicEntity {
                                    MajorName = "RUC (by odometer)",
                                    MinorName = @"Latest reading: 129,494 km",
                                    DetailText = @"Max distance: 120,000 km",
                                    RightText = @"Expired",
                                    LeftIcon = "https://portal.company.example/images/lamps/red.png",
                                },
                                new DynamicEntity {
                                    MajorName = "WOF",
                                    MinorName = @"Date issued: 01/05/2018",
                                    DetailText = @"Expires: 01/11/2018",
                                    RightText = @"Expires soon",
                                    LeftIcon = "https://portal.company.example/images/lamps/orange.png",
                                }
                            }
                        }
                    }
                },
                new DynamicPageEntity("Select task") {
                    URL = "selectTaskExamplePage.php",
                    Info = "729: Toyota Caldina Car [ENZ625]",
                    AllGroupContainers = new List<DynamicEntityGroupContainer>{
                        new DynamicEntityGroupContainer { 
                            // Task entries set MajorName, MinorName and LeftIcon, but no URL or
                            // DetailText.
                            Title = "Open tasks", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    MajorName = "Replace exhaust",
                                    MinorName = @"Task added 26/06/2018 by Alex",
                                    LeftIcon = "https://portal.company.example/images/lamps/triangle1_ex.png",
                                },
                                new DynamicEntity {
                                    MajorName = "Check radiator level",
                                    MinorName = @"Task added 28/07/2018 by Sam",
                                    LeftIcon = "https://portal.company.example/images/lamps/triangle3_ex.png",
                                },
                                new DynamicEntity {
                                    MajorName = "Left front wheel shudder",
                                    MinorName = @"Task added 04/08/2018 by Sam",
                                    LeftIcon = "https://portal.company.example/images/lamps/triangle3_ex.png",
                                },
                                new DynamicEntity {
                                    MajorName = "Replace cam belt next service",
                                    MinorName = @"Task added 01/10/2018 by Alex",
                                    LeftIcon = "https://portal.company.example/images/lamps/triangle5_ex.png",
                                }
                            }
                        },
                        new DynamicEntityGroupContainer { 
                            Title = "Options", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    // This option entity sets only MajorName.
                                    MajorName = "Display closed tasks",
                                }
                            }
                        }
                    }
                },
                new DynamicPageEntity("Select service log") {
                    URL = "selectServiceLogExamplePage.php",
                    Info = "1304: Kobelco 7150 150T Crawler Crane",
                    AllGroupContainers = new List<DynamicEntityGroupContainer>{
                        new DynamicEntityGroupContainer { 
                            // Each log entry packs its work lines into DetailText joined by '\n'
                            // characters; one entry uses two in a row, which leaves an empty line
                            // between its two work lines.
                            Title = "Service logs", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    MajorName = "29/08/2018 - Crawler Crane 500-hour service",
                                    MinorName = @"Serviced by: John Smith",
                                    DetailText =    @"Check track tension: Pass - Tightened" + '\n' +
                                                    @"Check track motors for leaks: Pass - Tightened loose bolts on left drive motor causing oil leak" + '\n' +
                                                    @"Check revolving lights: Pass - Cleaned up dirty contacts",
                                },
                                new DynamicEntity {
                                    MajorName = "09/03/2018 - Maintenance log",
                                    MinorName = @"Summary: Robway not working, Undertaken by: John Smith",
                                    DetailText =    @"Ran new power supply for robway" + '\n' +
                                                    @"Topped hyd tank with 80L of oil",
                                },
                                new DynamicEntity {
                                    MajorName = "07/03/2018 - Maintenance log",
                                    MinorName = @"Summary: Air conditioning, Undertaken by: Jordan Lee",
                                    DetailText =    @"Diagnose no gas in system. Pressurise system and find front seal leaking on compressor" + '\n' + '\n' +
                                                    @"Replace compressor and service system. Regas and test. Cycling all ok.",
                                },
                                new DynamicEntity {
                                    MajorName = "24/01/2018 - Maintenance log",
                                    MinorName = @"Summary: Wiring short, Undertaken by: Jordan Lee",
                                    DetailText =    @"Locate dead short on sol-5 rear pawl" + '\n' +
                                                    @"Replace coil and hirschmann plug." + '\n' +
                                                    @"Locate short circuit on gantry and open circuit power wire for hi speed slew. Repair and test. Ok",
                                },
                            }
                        }
                    }
                },
                new DynamicPageEntity("Select specification") {
                    URL = "selectSpecificationExamplePage.php",
                    Info = "Selected vehicle: 729: Toyota Caldina Car [ENZ625]",
                    AllGroupContainers = new List<DynamicEntityGroupContainer>{
                        new DynamicEntityGroupContainer { 
                            Title = "Specificatinons", 
                            AllGroupItems = new DynamicEntityGroup {
                                new DynamicEntity {
                                    // Specification rows put the field label in MajorName and its
                                    // value in MinorName.
                                    MajorName = "Vehicle no.",
                                    MinorName = "729"
                                },
                                new DynamicEntity {
                                    MajorName = "Make",
                                    MinorName = "Toyota"
                                },
                                new DynamicEntity {
                                    MajorName = "Model",
                                    MinorName = "Caldina"
                                },
                                new DynamicEntity {
                                    MajorName = "Vehicle class",
                                    MinorName = "Car"
                                },
                                new DynamicEntity {
                                    MajorName = "Rego",
                                    MinorName = "ENZ625"
                                },
                                new DynamicEntity {
                                    MajorName = "Serial no.",
                                    MinorName = "1818ABCD2929"
                                },
                                new DynamicEntity {
                                    MajorName = "Cylinders",
                                    MinorName = "4"
                                },
                                new DynamicEntity {
                                    MajorName = "Engine size",
                                    MinorName = "2L"
                                },
                            }
                        }
                    }
                }
            };

            // Forms are keyed by the page URL that opens them. Each Form ID selects its element
            // list in formElements.
            this.forms = new Dictionary<string, Form>
            {
                {
                    "labelCells.php",
                    new Form {
                        ID = 1,
                    }
                },
                {
                    "binaryCells.php",
                    new Form {
                        ID = 2,
                    }
                },
                {
                    "textInputCells.php",
                    new Form {
                        ID = 3,
                    }
                },
                {
                    "advancedInputCells.php",
                    new Form {
                        ID = 4,
                    }
                },
                {
                    "imageCells.php",
                    new Form {
                        ID = 5,
                    }
                },
                {
                    "exampleForm1.php",
                    new Form {
                        ID = 6,
                        Name = "Hazard Identification Form",
                        IsSubmittable = false,
                    }
                },
                {
                    "exampleForm2.php",
                    new Form {
                        ID = 7,
                        Name = "Tower Crane Service",
                    }
                },
            };

            // The URL keys are used only by page lookups. GetServiceLogType searches these entries
            // by ID.
            this.serviceLogTypes = new Dictionary<string, ServiceLogType>
            {
                {
                    "ServiceLogType1.php",
                    new ServiceLogType {
                        ID = 1,
                        ServiceLogTypeGroupID = 1,
                        ServiceLogTypeGroup="ServiceLogType_Group",
                        Name="ServiceLogType_Name",
                        Notes="ServiceLogType_Notes",
                        IsHushable=true,
                        SubTypeDisplayed=true,
                        SubTypePrompt="SubTypePrompt:",
                        DateValueDisplayed=true,
                        DateValuePrompt="DateValuePrompt:",
                        TimeValueDisplayed=true,
                        TimeValuePrompt="TimeValuePrompt:",
                        ScheduledDateValueDisplayed=true,
                        ScheduledDateValuePrompt="ScheduledValuePrompt:",
                        NumericValueDisplayed=true,
                        NumericValuePrompt="NumericValuePrompt:",
                        StringValueDisplayed=true,
                        StringValuePrompt="StringValuePrompt:",
                        TextValueDisplayed=true,
                        TextValuePrompt="TextValuePrompt:",
                        TextValueHeight=5,
                        BodyUserValueDisplayed=true,
                        BodyUserValuePrompt="BodyUserValuePrompt:",
                        BodyStringValueDisplayed=true,
                        BodyStringValuePrompt="BodyStringValuePrompt:",
                    }
                },
                {
                    "ServiceLogType2.php",
                    new ServiceLogType {
                        ID = 2,
                        ServiceLogTypeGroupID = 2,
                        Name="ServiceLogType_Name2",
                    }
                },
                {
                    "ServiceLogType3.php",
                    new ServiceLogType {
                        ID = 3,
                        ServiceLogTypeGroupID = 3,
                        Name="ServiceLogType_Name3",
                    }
                },
                {
                    "ServiceLogType4.php",
                    new ServiceLogType {
                        ID = 4,
                        ServiceLogTypeGroupID = 4,
                        Name="ServiceLogType_Name4",
                    }
                },
            };

            // The new and existing entries differ only in ID. The existing log carries ID 1, while
            // the new one keeps the default.
            this.serviceLogs = new Dictionary<string, ServiceLog>
            {
                {
                    "ServiceLogNew.php",
                    new ServiceLog {
                        HushEnabled = true,
                        ServiceLogTypeID = 1,
                        AllServiceLogTypes=new ObservableCollection<NotchValue> {
                            new NotchValue {IntValue=1, DisplayValue="ServiceLogType_Name", ReturnValue="ServiceLogType_Name"},
                            new NotchValue {IntValue=2, DisplayValue="ServiceLogType_Name2", ReturnValue="ServiceLogType_Name2"},
                            new NotchValue {IntValue=3, DisplayValue="ServiceLogType_Name3", ReturnValue="ServiceLogType_Name3"},
                            new NotchValue {IntValue=4, DisplayValue="ServiceLogType_Name4", ReturnValue="ServiceLogType_Name4"},
                        }
                    }
                },
                {
                    "ServiceLogExisting.php",
                    new ServiceLog {
                        ID = 1,
                        HushEnabled = true,
                        ServiceLogTypeID = 1,
                        AllServiceLogTypes=new ObservableCollection<NotchValue> {
                            new NotchValue {IntValue=1, DisplayValue="ServiceLogType_Name", ReturnValue="ServiceLogType_Name"},
                            new NotchValue {IntValue=2, DisplayValue="ServiceLogType_Name2", ReturnValue="ServiceLogType_Name2"},
                            new NotchValue {IntValue=3, DisplayValue="ServiceLogType_Name3", ReturnValue="ServiceLogType_Name3"},
                            new NotchValue {IntValue=4, DisplayValue="ServiceLogType_Name4", ReturnValue="ServiceLogType_Name4"},
                        }
                    }
                },
            };

            // Task types and results are returned as lists of the dictionary values, and their URL
            // keys are never looked up.
            this.taskTypes = new Dictionary<string, NotchValue>
            {
                {
                    "taskType1.php",
                    new NotchValue {
                        DisplayValue = "TaskType_1",
                        ReturnValue = "TT1",
                        IntValue = 1
                    }
                },
                {
                    "taskType2.php",
                    new NotchValue {
                        DisplayValue = "TaskType_2",
                        ReturnValue = "TT2",
                        IntValue = 2
                    }
                },
                {
                    "taskType3.php",
                    new NotchValue {
                        DisplayValue = "TaskType_3",
                        ReturnValue = "TT3",
                        IntValue = 3
                    }
                },
            };

            // Like taskTypes, each result has an IntValue from 1 to 3, a display name and a short
            // ReturnValue code.
            this.taskResults = new Dictionary<string, NotchValue>
            {
                {
                    "taskResult1.php",
                    new NotchValue {
                        DisplayValue = "TaskResult_1",
                        ReturnValue = "TR1",
                        IntValue = 1
                    }
                },
                {
                    "taskResult2.php",
                    new NotchValue {
                        DisplayValue = "TaskResult_2",
                        ReturnValue = "TR2",
                        IntValue = 2
                    }
                },
                {
                    "taskResult3.php",
                    new NotchValue {
                        DisplayValue = "TaskResult_3",
                        ReturnValue = "TR3",
                        IntValue = 3
                    }
                },
            };

            // These entries are reached only when a page loader is asked for "TaskModelNew.php" or
            // "TaskModelExisting.php" exactly; no page entity in dynamicPageEntities lists either
            // URL.
            this.taskModels = new Dictionary<string, TaskModel>
            {
                {
                    "TaskModelNew.php",
                    new TaskModel {
                        ID=1,
                    }
                },
                {
                    "TaskModelExisting.php",
                    new TaskModel {
                        ID=2,
                    }
                },
            };

            // The refresh test URLs are keys here, but GetPageEntityAsync intercepts the error URL
            // and remaps the tag URL before any lookup.
            this.resources = new Dictionary<string, ResourceModel>
            {
                {
                    "getResource.php",
                    new ResourceModel {
                        ID=1,
                    }
                },
                {
                    "getResourceRefreshError.php",
                    new ResourceModel {
                        ID=2,
                    }
                },
                {
                    "getResourceRefreshLoadsTag.php",
                    new ResourceModel {
                        ID=3,
                    }
                },
            };

            // getEquipmentTag.php is the target of the "Resource refresh loads tag" remap.
            this.equipmentTags = new Dictionary<string, EquipmentTag>
            {
                {
                    "getEquipmentTag.php",
                    new EquipmentTag {
                        ID=1,
                    }
                },
                {
                    "getEquipmentTagRefreshError.php",
                    new EquipmentTag {
                        ID=2,
                    }
                },
            };
            
            // The keys are Form IDs. Forms 3 and 5 have no entry, so they load with no elements.
            this.formElements = new Dictionary<long, ObservableCollection<FormElement>>
            {
                {
                    1,
                    new ObservableCollection<FormElement>
                    {
                        new FormElement {
                            // The last three text fields share one label and one default string
                            // and differ only in SetDefault and IsRequired, so they can be told
                            // apart only by those flags or by position.
                            formElementTypeID = FormElementType.Heading1, StringValue = "Text fields"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.TextField, StringValue = "Text field"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.TextField, StringValue = "Text field (default)",
                            DefaultStringValue = "Default string"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.TextField, StringValue = "Text field (default)",
                            DefaultStringValue = "Default string",
                            SetDefault = true
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.TextField, StringValue = "Text field (default)",
                            DefaultStringValue = "Default string",
                            IsRequired = true,
                        },
                    }
                },
                {
                    2,
                    new ObservableCollection<FormElement>
                    {
                        new FormElement {
                            // The Yes_No element below names these markers through
                            // BranchBeginMarkerName and BranchEndMarkerName. The strings must
                            // match exactly.
                            formElementTypeID = FormElementType.Heading1, StringValue = "Binary form elements"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.BranchEndMarker, StringValue = "test-marker-end"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.BranchBeginMarker, StringValue = "test-marker-start"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Yes/No",
                            BranchTriggerValue = 1,
                            BranchBeginMarkerName = "test-marker-start",
                            BranchEndMarkerName = "test-marker-end"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "1"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "2",
                            SetDefault = true
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "3",
                            IsRequired = true,
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "4",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "5",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "6",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "7",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "8",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "9",
                        },
                    }
                },
                {
                    4,
                    new ObservableCollection<FormElement>
                    {
                        new FormElement {
                            // DefaultMultiValue IntValues 1 and 3 must appear in
                            // AllChecklistValues for the defaults to match a listed option.
                            formElementTypeID = FormElementType.ChecklistControl, StringValue = "Checklist field",
                            SetDefault = true,
                            DefaultMultiValue = new List<MultiValueModel> {
                                new MultiValueModel { IntValue = 1, StringValue = "1_str"},
                                new MultiValueModel { IntValue = 3, StringValue = "3_str"}
                            },
                            FormatObject = new FormatObject {
                                ChecklistControl = new ChecklistControlFormatProperties {
                                    AllChecklistValues = new List<NotchValue> {
                                        new NotchValue { DisplayValue = "1_str", IntValue = 1},
                                        new NotchValue { DisplayValue = "2_str", IntValue = 2},
                                        new NotchValue { DisplayValue = "3_str", IntValue = 3},
                                        new NotchValue { DisplayValue = "4_str", IntValue = 4},
                                        new NotchValue { DisplayValue = "5_str", IntValue = 5}
                                    }
                                }
                            }
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Heading1, StringValue = "Sliders"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Slider, StringValue = "Slider field 1 (RO)",
                            SetDefault = true,
                            IsReadOnly = true,
                            FormatObject = new FormatObject {
                                SliderControl = new SliderFormatProperties {
                                    AllSliderValues = new List<NotchValue> {
                                        new NotchValue { DisplayValue = "1_str", IntValue = 1},
                                        new NotchValue { DisplayValue = "2_str", IntValue = 2},
                                        new NotchValue { DisplayValue = "3_str", IntValue = 3},
                                        new NotchValue { DisplayValue = "4_str", IntValue = 4},
                                        new NotchValue { DisplayValue = "5_str", IntValue = 5},
                                    }
                                }
                            }
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "1"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "2"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "3"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "4"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "5"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "6"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "7"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "8"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "9"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "10"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "11"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "12"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "13"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "14"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "15"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Slider, StringValue = "Slider field 3",
                            SetDefault = true,
                            FormatObject = new FormatObject {
                                SliderControl = new SliderFormatProperties {
                                    AllSliderValues = new List<NotchValue> {
                                        new NotchValue { DisplayValue = "1_str", IntValue = 1},
                                        new NotchValue { DisplayValue = "2_str", IntValue = 2},
                                        new NotchValue { DisplayValue = "3_str", IntValue = 3},
                                        new NotchValue { DisplayValue = "4_str", IntValue = 4},
                                        new NotchValue { DisplayValue = "5_str", IntValue = 5},
                                    }
                                }
                            }
                        },
                    }
                },
                {
                    6,
                    new ObservableCollection<FormElement>
                    {
                         new FormElement {
                            // Unlike the test forms, these elements carry formResponseData, so
                            // form 6 opens with answers already filled in; the risk slider's
                            // NumericValue of 4 equals its TriggerValue, and notch 4 is the one
                            // given a Color.
                            formElementTypeID = FormElementType.Heading1, StringValue = "1. Think through the task"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Comment, StringValue = "You can skip checks that are not applicable"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.TextField, StringValue = "Task:",
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Work scope and methods understood",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Standard work procedures in use",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Permit to work obtained",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Correct PPE?",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Equipment in good order",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Heading1, StringValue = "2. Spot the hazard"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Hazards observed or removed",
                            BitValue = 1,
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.TextArea, StringValue = "Details of hazards",
                            formResponseData = new FormResponseData {
                                StringValue = "Open trench requires edge protection",
                                MediaFilePaths = new ObservableCollection<PhotoRecord>
                                {
                                    new PhotoRecord{ Source = "https://app.company.example/images/samples/digger_trench.png"},
                                    new PhotoRecord{ Source = "https://app.company.example/images/samples/digger_trench_cone.png"},
                                }
                            }
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Heading1, StringValue = "3. Assess the risk"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Slider, StringValue = "Gauge the level of risk in carrying out the job from low to high.",
                            formResponseData = new FormResponseData {NumericValue = 4},
                            TriggerValue = 4,
                            IsPhotoOnTrigger=true,
                            IsCommentOnTrigger=true,
                            FormatObject = new FormatObject {
                                SliderControl = new SliderFormatProperties {
                                    AllSliderValues = new List<NotchValue> {
                                        new NotchValue { IntValue = 1, DisplayValue = "Low"},
                                        new NotchValue { IntValue = 2, DisplayValue = ""},
                                        new NotchValue { IntValue = 3, DisplayValue = "Med"},
                                        new NotchValue { IntValue = 4, DisplayValue = "", Color = Xamarin.Forms.Color.FromRgb(241, 158, 57)},
                                        new NotchValue { IntValue = 5, DisplayValue = "High"},
                                    }
                                }
                            }
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Heading1, StringValue = "4. Make the changes"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Hazards removed or controlled?",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                    }
                },
                {
                    7,
                    new ObservableCollection<FormElement>
                    {
                        new FormElement {
                            // Form 7 is also pre-answered: each Ticked_Unticked item has BitValue
                            // 1, the machine hours field holds 1885 and the signature field has
                            // one media entry.
                            formElementTypeID = FormElementType.Heading1, StringValue = "Gear and supplies"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Ticked_Unticked, StringValue = "Test weights on site",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Ticked_Unticked, StringValue = "Lifting chains",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Ticked_Unticked, StringValue = "Chain box",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Ticked_Unticked, StringValue = "Grease gun in cab",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Ticked_Unticked, StringValue = "Daily lubricants",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Ticked_Unticked, StringValue = "Daily/Weekly Checksheet book in cab",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Ticked_Unticked, StringValue = "Maintenance Log Book in cab",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Heading1, StringValue = "Service summary"
                        },
                        new FormElement {
                            formElementTypeID = FormElementType.Yes_No, StringValue = "Is the crane fit for operation?",
                            formResponseData = new FormResponseData {BitValue = 1},
                        },
                        new FormElement { 
                            formElementTypeID = FormElementType.TextArea, StringValue = "Other comments/notes",
                            formResponseData = new FormResponseData {
                                StringValue = "Winch gearbox a little noisy.\nNeeds more  grease on line.",
                            }
                        },
                        new FormElement { 
                            formElementTypeID = FormElementType.NumericField, StringValue = "Machine hours",
                            formResponseData = new FormResponseData {
                                NumericValue = 1885,
                            }
                        },
                        new FormElement { 
                            formElementTypeID = FormElementType.SignatureField, StringValue = "Signed (Crane Technician)",
                            formResponseData = new FormResponseData {
                                MediaFilePaths = new ObservableCollection<PhotoRecord>
                                {
                                    new PhotoRecord{ Source = "https://customer1.company.example/FormResponsePhotos/54945/28628_1.png"},
                                }
                            }
                        },
                    }
                }
            };
        }

      

      


        /// <summary>
        /// Nothing is awaited, so the method runs to the end on the caller's thread and returns an
        /// already completed task. On success it logs the user in, keeps the password for
        /// GetPassword and returns the matched sample User itself; on any failure CurrentUser and
        /// the kept password stay as they were.
        /// </summary>
        public async Task<User> GetUser(string username, string password)
        {
            // The username is checked before the password, so when both are empty only
            // USERNAME_NOT_SPECIFIED is reported.
            if (string.IsNullOrEmpty(username)) {
                // Failures carry the error type both as ID and as its enum name in Message, the
                // same shape ErrorModel builds.
                return new User { Error = new Error { ID = ErrorType.USERNAME_NOT_SPECIFIED, Message = ErrorType.USERNAME_NOT_SPECIFIED.ToString() } };
            }

            // An empty password is reported only once the username has passed its empty check, and
            // before any account lookup.
            if (string.IsNullOrEmpty(password)) {
                return new User { Error = new Error { ID = ErrorType.PASSWORD_NOT_SPECIFIED, Message = ErrorType.PASSWORD_NOT_SPECIFIED.ToString() } };
            }

            // The username match ignores case, and SingleOrDefault throws if two users share a
            // username. Keep usernames unique in the users list.
            User matchedUser = users.Where(u => u.Username.ToLower() == username.ToLower()).SingleOrDefault();
            // An unknown username and a wrong password give the same BAD_USER_OR_PASSWORD error.
            // Failures are returned as a User carrying an Error rather than thrown.
            if (matchedUser == null || (password != "CorrectPassword123" && password != "PASSWORD_PLACEHOLDER_1" && password != "PASSWORD_PLACEHOLDER_2" && password != "PASSWORD_PLACEHOLDER_3")) {
                // A username that differs from a sample account only in letter case still matches,
                // so only the password decides between success and this error for such a name.
                return new User { Error = new Error { ID = ErrorType.BAD_USER_OR_PASSWORD, Message = ErrorType.BAD_USER_OR_PASSWORD.ToString() } };
            }

            // Setting CurrentUser sends UserChangedMessage and then PrevUserChangedMessage, and
            // both go out before _password is updated, so any subscriber that calls GetPassword
            // while handling them gets the previous sign-in's password.
            this.CurrentUser = matchedUser;
            // _password is written only here, so Logout leaves the last password in place.
            _password = password;
            // The returned object is the entry in the users list, the same one CurrentUser now
            // holds.
            return matchedUser;
        }

        /// <summary>
        /// Nothing is awaited and the result is true in every case.
        /// </summary>
        public async Task<bool> Logout()
        {
            // Setting CurrentUser to null still sends UserChangedMessage, but the setter leaves
            // PreviousUserID as it was, so the last user can still be recalled.
            this.CurrentUser = null;
            return true;
        }

        /// <summary>
        /// Synchronous counterpart of GetAllFormElementsAsync without the delay; JSONResponse is
        /// never set here, even for FormID 2.
        /// </summary>
        public UniversalModel GetAllFormElements(FormResponse formResponse)
        {
            ObservableCollection<FormElement> response;
            // Form elements are keyed by FormID. IDs with no entry, such as 3 and 5, leave
            // AllFormElements null instead of empty.
            this.formElements.TryGetValue(formResponse.FormID, out response);

            // The collection returned is the one stored in formElements, not a copy, so a caller
            // that adds or removes elements changes what later calls return for that Form ID.
            return new UniversalModel { AllFormElements = response, };
        }

        /// <summary>
        /// Example: FormID 2 resolves after about 7.5 seconds to the binary-cells elements with
        /// JSONResponse "Different", while FormID 6 gives its pre-answered elements and sets no
        /// JSONResponse.
        /// </summary>
        public async Task<UniversalModel> GetAllFormElementsAsync(FormResponse formResponse)
        {
            // The 7.5-second delay exercises slow form loading. For FormID 2, JSONResponse is set
            // to "Different" so callers can detect a changed response after the wait.
            await Task.Delay(7500);
            ObservableCollection<FormElement> response;
            // The lookup runs only after the delay, so a change to formElements made during the
            // wait is visible in the result.
            this.formElements.TryGetValue(formResponse.FormID, out response);

            UniversalModel uModel = new UniversalModel { AllFormElements = response, };
            if (formResponse.FormID == 2) { uModel.JSONResponse = "Different"; }

            // For a Form ID with no entry the model still returns, with AllFormElements null and,
            // unless the ID is 2, no JSONResponse.
            return uModel;
        }

        /// <summary>
        /// Returns a UniversalModel with no members set, for any customer ID.
        /// </summary>
        public UniversalModel GetAllCustomerUsersList(long customer_id) { return new UniversalModel(); }

        /// <summary>
        /// Same empty model as the synchronous version, complete on return since nothing is
        /// awaited.
        /// </summary>
        public async Task<UniversalModel> GetAllCustomerUsersListAsync(long customer_id) { return new UniversalModel(); }

        /// <summary>
        /// Example: ID 3 matches the "ServiceLogType3.php" entry, whose Name is
        /// "ServiceLogType_Name3"; only ID 1 carries the full set of prompts and display flags.
        /// </summary>
        public UniversalModel GetServiceLogType(long serviceLogType_id)
        {
            // Service log types are matched by ID across the dictionary values. The first match
            // wins, and an unknown ID leaves ServiceLogType null.
            return new UniversalModel
            {
                ServiceLogType = this.serviceLogTypes.Select(d => d.Value).FirstOrDefault(d => d.ID == serviceLogType_id)
            };
        }

        /// <summary>
        /// Same lookup as GetServiceLogType with no delay; the task is complete on return.
        /// </summary>
        public async Task<UniversalModel> GetServiceLogTypeAsync(long serviceLogType_id)
        {
            return new UniversalModel
            {
                ServiceLogType = this.serviceLogTypes.Select(d => d.Value).FirstOrDefault(d => d.ID == serviceLogType_id)
            };
        }

        /// <summary>
        /// No copy is stored in serviceLogs, so a saved log is not found by a later page lookup.
        /// </summary>
        public async Task<UniversalModel> PutServiceLog(ServiceLog serviceLog, String TransactionID = null)
        {
            // The caller's own ServiceLog object is given ID 10 and returned inside the model, so
            // every save looks like the same stored record.
            serviceLog.ID = 10;
            return new UniversalModel { ServiceLog = serviceLog };
        }

        public UniversalModel GetAllTaskTypes(long userCustomer_id, long? equipment_id)
        {
            // Each call builds a new list, but the NotchValue objects in it are the shared
            // instances from the dictionary.
            return new UniversalModel { AllTaskTypes = this.taskTypes.Select(d => d.Value).ToList() };
        }

        /// <summary>
        /// Returns the three sample results for any customer ID, each call in a new list.
        /// </summary>
        public UniversalModel GetAllTaskResults(long userCustomer_id)
        {
            return new UniversalModel { AllTaskResults = this.taskResults.Select(d => d.Value).ToList() };
        }

        /// <summary>
        /// Same result as GetAllTaskTypes, complete on return since nothing is awaited.
        /// </summary>
        public async Task<UniversalModel> GetAllTaskTypesAsync(long userCustomer_id, long? equipment_id)
        {
            return new UniversalModel { AllTaskTypes = this.taskTypes.Select(d => d.Value).ToList() };
        }

        /// <summary>
        /// Same result as GetAllTaskResults, complete on return since nothing is awaited.
        /// </summary>
        public async Task<UniversalModel> GetAllTaskResultsAsync(long userCustomer_id)
        {
            return new UniversalModel { AllTaskResults = this.taskResults.Select(d => d.Value).ToList() };
        }

        /// <summary>
        /// Get the sample page entities, form, service log, task, resource and equipment tag registered for a page URL,
        /// together with the model serialized as a JSON response [JSONResponse].
        /// </summary>
        /// <param name="newPageUrl">The URL of the page to go to</param>
        public UniversalModel GetPageEntity(User user, string newPageUrl)
        {
            // These remaps apply only to the synchronous path, and GetPageEntityAsync maps the
            // same URLs differently. For example, "loadedObjectChanges.php" resolves here to form
            // ID 1 under "labelCells.php".
            if (newPageUrl == "loadedObjectChanges.php") { newPageUrl = "labelCells.php"; }
            // Example: "getListRefreshLoadsNewList.php" becomes the first page's key, so the model
            // carries the full first page list with its five sections.
            if (newPageUrl == "getListRefreshLoadsNewList.php") { newPageUrl = "getCheckPageEntities.php?userID=1"; }
            // On this path the tag-refresh URL loads the resource with ID 1 and no page list; the
            // async path loads the form-selection page instead.
            if (newPageUrl == "getEquipmentTagRefreshLoadsNewList.php") { newPageUrl = "getResource.php"; }

            // SingleOrDefault throws if two page entities share a URL, so every URL in
            // dynamicPageEntities must stay unique. An unknown URL gives a null AllPageEntities.
            DynamicPageEntity pageEntityModel = dynamicPageEntities.Where(p => p.URL == newPageUrl).SingleOrDefault();

            // One URL is looked up in every sample dictionary, so a key added to more than one
            // dictionary fills several members of the same model. Keys are compared exactly,
            // including any query string.
            this.forms.TryGetValue(newPageUrl, out Form form);
            // newPageUrl must not be null here, since Dictionary.TryGetValue throws
            // ArgumentNullException on a null key and this method, unlike GetPageEntityAsync, has
            // no null check before the lookups.
            this.serviceLogs.TryGetValue(newPageUrl, out ServiceLog serviceLog);
            this.taskModels.TryGetValue(newPageUrl, out TaskModel taskModel);
            // The refresh-error URLs are not intercepted on this path:
            // "getResourceRefreshError.php" yields resource ID 2,
            // "getEquipmentTagRefreshError.php" yields tag ID 2, and
            // "getResourceRefreshLoadsTag.php" yields resource ID 3.
            this.resources.TryGetValue(newPageUrl, out ResourceModel resource);
            this.equipmentTags.TryGetValue(newPageUrl, out EquipmentTag equipmentTag);

            // Example: "labelCells.php" gives a model with Form ID 1 and every other lookup member
            // null, since that URL is a key only in forms. A URL found nowhere still returns a
            // model, with all lookup members null.
            UniversalModel uModel = new UniversalModel
            {
                AllPageEntities = pageEntityModel,
                Form = form,
                ServiceLog = serviceLog,
                TaskModel = taskModel,
                Resource = resource,
                EquipmentTag = equipmentTag,
            };

            // JSONResponse is built from the model before it is set, so the serialized text holds
            // the lookups but not the JSONResponse value itself.
            uModel.JSONResponse = JsonConvert.SerializeObject(uModel);

            return uModel;
        }

        /// <summary>
        /// Get the sample page entities, form, service log, task, resource and equipment tag registered for a page URL,
        /// together with the model serialized as a JSON response [JSONResponse]. Some test URLs are delayed or return an error.
        /// </summary>
        /// <param name="newPageUrl">The URL of the page to go to, or null to get no model</param>
        public async Task<UniversalModel> GetPageEntityAsync(User user, string newPageUrl)
        {
            // A null URL returns null rather than an empty model. GetPageEntityWithRedirectsAsync
            // takes that null as the signal to stop and return what it has collected so far.
            if (newPageUrl == null) { return null; }
            // Both refresh-error URLs wait 2 seconds and then return only an Error, with no
            // entities and no JSONResponse. This lets the caller's loading state show before the
            // failure arrives.
            if (newPageUrl == "getEquipmentTagRefreshError.php" || newPageUrl == "getResourceRefreshError.php") {
                // The two-second wait happens before any lookup, and this branch returns without
                // reading the sample dictionaries.
                await Task.Delay(2000);
                return new UniversalModel
                {
                    Error = ErrorHelper.GenerateError(ErrorType.UNKNOWN, "Some debugging error occured"),
                };
            }
            // The remapping happens after the delay, so the caller receives the equipment tag
            // registered under getEquipmentTag.php in place of the resource it asked for. This
            // tests a refresh that changes the kind of object shown.
            if (newPageUrl == "getResourceRefreshLoadsTag.php") { await Task.Delay(2000); newPageUrl = "getEquipmentTag.php"; }
            // These two test URLs are remapped differently here than in GetPageEntity. The async
            // path returns the "Select Form" list, while the synchronous path returns other sample
            // data.
            if (newPageUrl == "getEquipmentTagRefreshLoadsNewList.php") { await Task.Delay(2000); newPageUrl = "selectFormExamplePage.php"; }
            // The checks run in sequence on the possibly remapped value, but no remap target
            // matches a later test, so each URL is remapped at most once and waits at most two
            // seconds before the lookup.
            if (newPageUrl == "getListRefreshLoadsNewList.php") { await Task.Delay(2000); newPageUrl = "selectFormExamplePage.php"; }

            // Unlike GetPageEntity, "loadedObjectChanges.php" is not remapped here, so it matches
            // no page or dictionary key and returns a model whose lookup members are all null.
            DynamicPageEntity pageEntityModel = dynamicPageEntities.Where(p => p.URL == newPageUrl).SingleOrDefault();

            // The null check at the top means no null key reaches these dictionary lookups.
            this.forms.TryGetValue(newPageUrl, out Form form);
            this.serviceLogs.TryGetValue(newPageUrl, out ServiceLog serviceLog);
            this.taskModels.TryGetValue(newPageUrl, out TaskModel taskModel);
            this.resources.TryGetValue(newPageUrl, out ResourceModel resource);
            this.equipmentTags.TryGetValue(newPageUrl, out EquipmentTag equipmentTag);

            UniversalModel uModel = new UniversalModel
            {
                AllPageEntities = pageEntityModel,
                Form = form,
                ServiceLog = serviceLog,
                TaskModel = taskModel,
                Resource = resource,
                EquipmentTag = equipmentTag,
            };

            // The serialized text holds whichever lookups matched, for example Form ID 2 for
            // "binaryCells.php", before the wait below replaces it.
            uModel.JSONResponse = JsonConvert.SerializeObject(uModel);

            // JSONResponse is serialized before this change, so after the 5-second wait it no
            // longer matches the model. A caller comparing responses will see that the loaded
            // object has changed.
            if (newPageUrl == "binaryCells.php") { await Task.Delay(5000); uModel.JSONResponse = "Changed"; }

            // Example: "binaryCells.php" returns after about five seconds with Form ID 2 and
            // JSONResponse "Changed"; "getResourceRefreshLoadsTag.php" returns after about two
            // seconds with equipment tag ID 1 and no resource.
            return uModel;
        }

        /// <summary>
        /// Collects models in fetch order, the first for newPageUrl itself. Each step calls
        /// GetPageEntity, so the synchronous remaps apply and newPageUrl must not be null.
        /// </summary>
        public List<UniversalModel> GetPageEntityWithRedirects(string newPageUrl)
        {
            List<UniversalModel> universalModels = new List<UniversalModel>();
            // Counts fetches made so far; together with the check after each Add it caps the loop.
            int getCounter = 0;
            UniversalModel uModel;
            string urlToGet = newPageUrl;
            // The loop stops after the sixth fetch at most, because getCounter exceeds 5 after the
            // sixth model is added. A redirect cycle therefore cannot run forever.
            do {
                // Single models.
                uModel = GetPageEntity(this.CurrentUser, urlToGet);
                // The model is stored before the cap and the Redirect are checked, so the last
                // fetched model is in the list even when the loop stops.
                universalModels.Add(uModel);

                getCounter++;
                // Reaching six fetches stops the loop before Redirect is read, so the sixth
                // model's Redirect is never followed.
                if (getCounter > 5) { break; }

                // A blank or whitespace Redirect ends the loop. The models built by GetPageEntity
                // set no Redirect, so a single pass is the usual result.
                if (!string.IsNullOrWhiteSpace(uModel.Redirect)) { urlToGet = uModel.Redirect; }
                else { urlToGet = null; }
            } while (!string.IsNullOrWhiteSpace(urlToGet));


            // Example: "labelCells.php" gives a one-item list holding Form ID 1, because
            // GetPageEntity sets no Redirect.
            return universalModels;
        }

        /// <summary>
        /// Same loop as GetPageEntityWithRedirects but over GetPageEntityAsync, so each step
        /// carries that method's delays, remaps and error replies; an error model is added to the
        /// list like any other.
        /// </summary>
        public async Task<List<UniversalModel>> GetPageEntityWithRedirectsAsync(string newPageUrl)
        {
            List<UniversalModel> universalModels = new List<UniversalModel>();
            int getCounter = 0;
            UniversalModel uModel;
            string urlToGet = newPageUrl;
            // CurrentUser is read afresh for each step, so a logout during a delayed step passes
            // null for the later steps.
            do {
                // Single models.
                uModel = await this.GetPageEntityAsync(this.CurrentUser, urlToGet);

                // A null model adds nothing and ends the loop, so the list may be empty when the
                // starting URL is null.
                if (uModel == null) { return universalModels; }

                universalModels.Add(uModel);

                // The counter rises only for models actually added, so a null model never counts
                // toward the cap.
                getCounter++;
                // As in the synchronous version, at most six models are fetched, including the
                // first.
                if (getCounter > 5) { break; }

                // A Redirect is followed by calling GetPageEntityAsync again with it as the URL;
                // the models built there set no Redirect, so in practice the loop ends after the
                // first pass.
                if (!string.IsNullOrWhiteSpace(uModel.Redirect)) { urlToGet = uModel.Redirect; }
                else { urlToGet = null; }
            } while (!string.IsNullOrWhiteSpace(urlToGet));


            // Example: "getResourceRefreshError.php" gives, after about two seconds, a one-item
            // list holding the error model.
            return universalModels;
        }

        public async Task<UniversalModel> GetAppVersion(string AppName, Version currentVersion = null) { 
            // Only ID is set on the AppVersion, and nothing is awaited, so the task is complete on
            // return.
            AppVersion appVersion = new AppVersion { ID = 0 };
            // Only the version with ID 0 is returned, whatever AppName and currentVersion are
            // passed.
            return new UniversalModel { AppVersion = appVersion };
        }

        public UniversalModel GetAllUserCustomers()
        {
            // A new single-customer list is built on every call.
            List<UserCustomer> list = new List<UserCustomer> { new UserCustomer { CustomerName = "Test Customer" } };
            // Because the list is new each time, a caller that changes it does not affect later
            // calls.
            return new UniversalModel { AllUserCustomers = list };
        }

        /// <summary>
        /// Same single-customer list as GetAllUserCustomers, built anew here as well and complete
        /// on return.
        /// </summary>
        public async Task<UniversalModel> GetAllUserCustomersAsync()
        {
            List<UserCustomer> list = new List<UserCustomer> { new UserCustomer { CustomerName = "Test Customer" } };
            return new UniversalModel { AllUserCustomers = list };
        }

        /// <summary>
        /// Returns the same constant whoever has logged in; the username of the last sign-in is not
        /// kept, unlike its password.
        /// </summary>
        public string GetUsername() { return ""; }

        // The password of the last sign-in, so App refreshes the home list as with a stored password.
        string _password = "";

        /// <summary>
        /// Task.FromResult gives an already completed task; the value stays at its initial setting
        /// until the first successful GetUser.
        /// </summary>
        public Task<string> GetPassword() { return Task.FromResult(_password); }

        /// <summary>
        /// Sample equipment for the tag pairing list, and sample customers that the user may join.
        /// </summary>
        List<Equipment> equipment = new List<Equipment>
        {
            new Equipment { ID = 729, MajorName = "729: Toyota Caldina Car [ENZ625]", MinorName = "Car" },
            new Equipment { ID = 1304, MajorName = "1304: Kobelco 7150", MinorName = "Crane" },
        };
        /// <summary>
        /// Customers offered to the user; AssignCustomersAsync rewrites their IsSelected flags and
        /// can append new ones, and those changes last for the life of this instance.
        /// </summary>
        List<PotentialCustomer> potentialCustomers = new List<PotentialCustomer>
        {
            new PotentialCustomer { ID = 1, MajorName = "Test Customer", IsSelected = true },
            new PotentialCustomer { ID = 2, MajorName = "Second Customer" },
        };

        /// <summary>
        /// The accepted passwords of GetUser.
        /// </summary>
        static bool IsCorrectPassword(string password)
        {
            // GetUser tests the same passwords inline, so a password added to one list and not the
            // other would log in but fail ChangePassword, or the reverse.
            return password == "CorrectPassword123" || password == "PASSWORD_PLACEHOLDER_1" || password == "PASSWORD_PLACEHOLDER_2" || password == "PASSWORD_PLACEHOLDER_3";
        }

        /// <summary>
        /// Builds the same error shape GetUser builds inline: the error type as ID and its enum
        /// name as Message, with no other member set.
        /// </summary>
        static UniversalModel ErrorModel(ErrorType type)
        {
            return new UniversalModel { Error = new Error { ID = type, Message = type.ToString() } };
        }

        /// <summary>
        /// No copy is kept, so the saved file cannot be listed or fetched afterwards.
        /// </summary>
        public async Task<UniversalModel> PutFile(FileRecord fileRecord, string TransactionID = null)
        {
            // The caller's record is given ID 10, as PutServiceLog does with its log.
            fileRecord.ID = 10;
            return new UniversalModel { FileRecord = fileRecord };
        }

        /// <summary>
        /// Nothing is downloaded: the mock has no file server.
        /// </summary>
        public async Task<bool> DownloadFile(FileRecord fileRecord, bool force = false) { return false; }

        /// <summary>
        /// There is never a download in progress, so no progress value is reported for any record.
        /// </summary>
        public double? DownloadFileStatus(FileRecord fileRecord) { return null; }

        /// <summary>
        /// Each call wraps the two sample machines in a new ObservableCollection, so adding or
        /// removing items in the returned collection leaves the equipment field unchanged.
        /// </summary>
        public UniversalModel GetAllEquipmentList(long user_customer_id)
        {
            return new UniversalModel { AllEquipment = new ObservableCollection<Equipment>(this.equipment) };
        }

        /// <summary>
        /// Same result as GetAllEquipmentList, complete on return since nothing is awaited.
        /// </summary>
        public async Task<UniversalModel> GetAllEquipmentListAsync(long user_customer_id)
        {
            return new UniversalModel { AllEquipment = new ObservableCollection<Equipment>(this.equipment) };
        }

        /// <summary>
        /// Returns the caller's tag with Success true and assigns no ID, unlike PutResource and
        /// PutTask; nothing is added to equipmentTags.
        /// </summary>
        public async Task<UniversalModel> PutEquipmentTag(EquipmentTag equipmentTag, string TransactionID = null)
        {
            return new UniversalModel { Success = true, EquipmentTag = equipmentTag };
        }

        /// <summary>
        /// A new log of the given type, for the customer, user-customer and equipment given. An
        /// unknown type ID leaves ServiceLogType null.
        /// </summary>
        public UniversalModel GetEmptyServiceLog(long serviceLogType_id, long customer_id, long userCustomer_id, long equipment_id)
        {
            // Example: type 1 returns a log whose ServiceLogType is the fully prompted sample
            // type, while type 9 returns a log with ServiceLogTypeID 9 and ServiceLogType null.
            return new UniversalModel
            {
                ServiceLog = new ServiceLog
                {
                    ServiceLogTypeID = serviceLogType_id,
                    ServiceLogType = this.serviceLogTypes.Select(d => d.Value).FirstOrDefault(d => d.ID == serviceLogType_id),
                    CustomerID = customer_id,
                    EquipmentID = equipment_id,
                }
            };
        }

        /// <summary>
        /// Delegates to the synchronous method, so both return the same result, without delay.
        /// </summary>
        public async Task<UniversalModel> GetEmptyServiceLogAsync(long serviceLogType_id, long customer_id, long userCustomer_id, long equipment_id)
        {
            return GetEmptyServiceLog(serviceLogType_id, customer_id, userCustomer_id, equipment_id);
        }

        /// <summary>
        /// Reports success without removing anything, so the sample logs are still found by later
        /// page lookups.
        /// </summary>
        public async Task<UniversalModel> DeleteServiceLog(ServiceLog serviceLog) { return new UniversalModel { Success = true }; }

        /// <summary>
        /// The caller's model is given ID 10 and TaskID repeats that number, so either can be read
        /// after a save; nothing is added to taskModels.
        /// </summary>
        public async Task<UniversalModel> PutTask(TaskModel taskModel, string TransactionID = null)
        {
            taskModel.ID = 10;
            return new UniversalModel { TaskID = 10, TaskModel = taskModel };
        }

        /// <summary>
        /// Reports success and leaves taskModels unchanged.
        /// </summary>
        public async Task<UniversalModel> DeleteTaskModel(TaskModel taskModel) { return new UniversalModel { Success = true }; }

        /// <summary>
        /// The note is returned as given, with Success true and no ID assigned.
        /// </summary>
        public async Task<UniversalModel> PutEquipmentNote(EquipmentNote equipmentNote, string TransactionID = null)
        {
            return new UniversalModel { Success = true, EquipmentNote = equipmentNote };
        }
        /// <summary>
        /// Echoes the equipment with Success true; the list GetAllEquipmentList serves is not
        /// changed.
        /// </summary>
        public async Task<UniversalModel> PutEquipment(Equipment equipment, string TransactionID = null)
        {
            return new UniversalModel { Success = true, Equipment = equipment };
        }
        /// <summary>
        /// Echoes the assignment with Success true and stores nothing.
        /// </summary>
        public async Task<UniversalModel> PutEquipmentAssignment(EquipmentAssignment equipmentAssignment, string TransactionID = null)
        {
            return new UniversalModel { Success = true, EquipmentAssignment = equipmentAssignment };
        }
        /// <summary>
        /// Echoes the specifications with Success true and stores nothing, so the specification
        /// page list keeps its fixed rows.
        /// </summary>
        public async Task<UniversalModel> PutEquipmentSpecifications(EquipmentSpecifications equipmentSpecifications, string TransactionID = null)
        {
            return new UniversalModel { Success = true, EquipmentSpecifications = equipmentSpecifications };
        }
        /// <summary>
        /// The caller's resource gets ID 10, also returned as the model's ID, and resources is not
        /// changed, so page lookups still return the sample resources.
        /// </summary>
        public async Task<UniversalModel> PutResource(ResourceModel resourceModel, string TransactionID = null)
        {
            resourceModel.ID = 10;
            return new UniversalModel { Success = true, ID = 10, Resource = resourceModel };
        }

        /// <summary>
        /// The caller's response gets ID 10, but the model carries only FormResponseID 10 and not
        /// the response itself, so a caller needing the object must keep its own reference.
        /// </summary>
        public async Task<UniversalModel> PutFormResponse(FormResponse formResponse, string TransactionID = null)
        {
            formResponse.ID = 10;
            return new UniversalModel { FormResponseID = 10 };
        }

        /// <summary>
        /// Reports success for any response, data and photo, and stores nothing.
        /// </summary>
        public async Task<UniversalModel> PutCheckFormPhoto(FormResponse formResponse, FormResponseData formResponseData, PhotoRecord photoRecord, string TransactionID = null)
        {
            return new UniversalModel { Success = true };
        }

        /// <summary>
        /// Reports success for any saved response ID.
        /// </summary>
        public async Task<UniversalModel> SubmitSavedCheckFormResponse(int formReponseID, string TransactionID = null)
        {
            return new UniversalModel { Success = true };
        }

        /// <summary>
        /// Reports success and deletes nothing.
        /// </summary>
        public async Task<UniversalModel> DeleteSavedCheckFormResponse(FormResponse formResponse) { return new UniversalModel { Success = true }; }

        /// <summary>
        /// Checks the passwords as the server does; the current password must be one GetUser
        /// accepts.
        /// </summary>
        public async Task<UniversalModel> ChangePassword(string currentPassword, string newPassword, string newPasswordRetyped)
        {
            // Checks run in this order and the first failure is returned: empty current password,
            // empty new password, mismatch between the new entries, then a current password
            // GetUser would not accept.
            if (string.IsNullOrEmpty(currentPassword)) { return ErrorModel(ErrorType.EXISTING_PASSWORD_NOT_SPECIFIED); }
            if (string.IsNullOrEmpty(newPassword)) { return ErrorModel(ErrorType.NEW_PASSWORD_NOT_PROVIDED); }
            // Example: a wrong current password with new entries that differ returns
            // PASSWORD_MISTYPED, because the mismatch test comes before the password test.
            if (newPassword != newPasswordRetyped) { return ErrorModel(ErrorType.PASSWORD_MISTYPED); }
            // The comparison is against the fixed accepted set, not against the password of the
            // current sign-in.
            if (!IsCorrectPassword(currentPassword)) { return ErrorModel(ErrorType.WRONG_PASSWORD); }
            // Success changes nothing: GetUser keeps accepting the same passwords and _password is
            // not updated.
            return new UniversalModel { Success = true };
        }

        /// <summary>
        /// Matches usernames ignoring case, as GetUser does; Any is used here, so repeated
        /// usernames do not throw as GetUser's SingleOrDefault would.
        /// </summary>
        public async Task<UniversalModel> ResetPassword(string username)
        {
            if (string.IsNullOrEmpty(username)) { return ErrorModel(ErrorType.USERNAME_NOT_SPECIFIED); }
            if (!users.Any(u => u.Username.ToLower() == username.ToLower())) { return ErrorModel(ErrorType.USER_NOT_FOUND); }
            // Nothing is changed for a known user; the model only reports Success true.
            return new UniversalModel { Success = true };
        }

        /// <summary>
        /// A new account is added to the sample users, so GetUser finds it afterwards (with one of
        /// the accepted passwords).
        /// </summary>
        public async Task<UniversalModel> CreateAccount(string firstName, string lastName, string newUsername, string newPassword, string retypePassword)
        {
            // Checks run top to bottom and the first failure is returned, so with every field
            // empty only FIRST_NAME_NOT_SPECIFIED is reported.
            if (string.IsNullOrEmpty(firstName)) { return ErrorModel(ErrorType.FIRST_NAME_NOT_SPECIFIED); }
            if (string.IsNullOrEmpty(lastName)) { return ErrorModel(ErrorType.LAST_NAME_NOT_SPECIFIED); }
            if (string.IsNullOrEmpty(newUsername)) { return ErrorModel(ErrorType.USERNAME_NOT_SPECIFIED); }
            if (string.IsNullOrEmpty(newPassword)) { return ErrorModel(ErrorType.PASSWORD_NOT_SPECIFIED); }
            if (newPassword != retypePassword) { return ErrorModel(ErrorType.PASSWORD_MISTYPED); }
            // Example: a four-character password such as "abcd" fails here while "abcde" passes;
            // this runs after the retype check, so a mismatched short password reports
            // PASSWORD_MISTYPED instead.
            if (newPassword.Length < 5) { return ErrorModel(ErrorType.PASSWORD_MUST_BE_AT_LEAST_5_CHARACTERS_LONG); }
            // The uniqueness test ignores case, matching GetUser's lookup, which keeps GetUser's
            // SingleOrDefault from finding two matches for one login.
            if (users.Any(u => u.Username.ToLower() == newUsername.ToLower())) { return ErrorModel(ErrorType.USER_ALREADY_EXISTS); }

            // The new ID is one more than the largest existing ID: with the two sample users both
            // at ID 1, the first new account gets 2 and the next 3. Only the username, ID and a
            // SecurityLevel of 3 are kept on the new User.
            users.Add(new User { ID = users.Max(u => u.ID) + 1, Username = newUsername, SecurityLevel = 3 });
            return new UniversalModel { Success = true };
        }

        /// <summary>
        /// Returns a new list holding the same customer objects, so IsSelected values read from it
        /// reflect the latest AssignCustomersAsync call.
        /// </summary>
        public UniversalModel GetAllPotentialCustomers()
        {
            return new UniversalModel { AllPotentialCustomers = this.potentialCustomers.ToList() };
        }

        /// <summary>
        /// Same result as GetAllPotentialCustomers, complete on return since nothing is awaited.
        /// </summary>
        public async Task<UniversalModel> GetAllPotentialCustomersAsync()
        {
            return new UniversalModel { AllPotentialCustomers = this.potentialCustomers.ToList() };
        }

        /// <summary>
        /// Stores the selection; a new customer name is added as a selected customer.
        /// </summary>
        public async Task<UniversalModel> AssignCustomersAsync(List<PotentialCustomer> assignCustomers, string newCustomer = null)
        {
            // A newCustomer that is empty or whitespace fails first; null means no new customer at
            // all.
            if (newCustomer != null && string.IsNullOrWhiteSpace(newCustomer)) { return ErrorModel(ErrorType.NEW_CUSTOMER_NAME_IS_EMPTY); }
            // Example: assignCustomers null and newCustomer null gives NO_CUSTOMERS_SELECTED, but
            // a non-blank newCustomer alone passes, since it will be added already selected.
            if ((assignCustomers == null || !assignCustomers.Any(c => c.IsSelected)) && newCustomer == null) { return ErrorModel(ErrorType.NO_CUSTOMERS_SELECTED); }

            if (assignCustomers != null)
            {
                // Every stored customer is rewritten, so one missing from assignCustomers, or
                // present but not selected, ends up unselected; entries whose ID is not stored are
                // skipped.
                foreach (var customer in this.potentialCustomers)
                {
                    customer.IsSelected = assignCustomers.Any(c => c.ID == customer.ID && c.IsSelected);
                }
            }
            // The new customer is added after the selection loop, so it stays selected even though
            // it is absent from assignCustomers.
            if (newCustomer != null)
            {
                // New IDs continue from the highest stored ID: starting from IDs 1 and 2 the first
                // new customer gets 3. The name is not compared with existing names, so a repeated
                // name is added again under a new ID.
                this.potentialCustomers.Add(new PotentialCustomer { ID = this.potentialCustomers.Max(c => c.ID) + 1, MajorName = newCustomer, IsSelected = true });
            }
            return new UniversalModel { Success = true };
        }
    }
}
