/*
 * Checks model and manager rules directly, without a Phone. It covers the JSON handling of flags
 * and photo lists, the error round trip through SessionManager, and which errors ErrorHelper
 * treats as cachable. It also covers which form rows are filtered out for sending, how
 * NavigationStateModel moves from one state to the next, and an OutboxModel read back from Realm.
 * The expected JSON strings contain a space after each colon, which relies on the indented
 * formatting set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PelnoTra.Managers;
using PelnoTra.Models;
using Realms;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// The rules of the app's models that its jobs rest on: flags on the wire, errors parsed back
    /// from a reply, which errors keep an outbox item queued, what a form sends, how the list
    /// navigation moves on, and the outbox keeping its items.
    /// </summary>
    public class ModelRulesTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so these settings are in place before every
        /// test runs.
        /// </summary>
        public ModelRulesTests()
        {
            // The settings App sets for every JsonConvert call.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                CheckAdditionalContent = false
            };
        }

        [Fact]
        public void FlagsTravelAsZeroAndOne()
        {
            // Flags are read from 1, 0 and the string "1", and a JSON null on IsReadOnly reads as
            // false, while the nullable IsSample stays null.
            var form = JsonConvert.DeserializeObject<Form>("{\"isSample\":1,\"IsSavable\":0,\"IsSubmittable\":\"1\",\"isReadOnly\":null}");
            Assert.True(form.IsSample);
            Assert.False(form.IsSavable);
            Assert.True(form.IsSubmittable);
            Assert.False(form.IsReadOnly);
            Assert.Null(JsonConvert.DeserializeObject<Form>("{\"isSample\":null}").IsSample);

            // When written, true and false become 1 and 0, and a null flag is written as null.
            string json = JsonConvert.SerializeObject(new Form { IsSample = true, IsSavable = false });
            Assert.Contains("\"isSample\": 1", json);
            Assert.Contains("\"IsSavable\": 0", json);
            Assert.Contains("\"isSample\": null", JsonConvert.SerializeObject(new Form { IsSample = null }));

            // UnambiguousFlag is inverted: 0 means "apply the defaults".
            Assert.True(JsonConvert.DeserializeObject<FormElement>("{\"UnambiguousFlag\":0}").SetDefault);
            Assert.False(JsonConvert.DeserializeObject<FormElement>("{\"UnambiguousFlag\":1}").SetDefault);
            // SetDefault true is written back as 0, the inverse of its meaning.
            Assert.Contains("\"UnambiguousFlag\": 0", JsonConvert.SerializeObject(new FormElement { SetDefault = true }));
        }

        [Fact]
        public void LocalErrorIsParsedBackAsTheReplysError()
        {
            var sessionManager = new SessionManager();
            // The generated error is turned into reply text, and both GetUniversalModel and
            // GetError read its ID and message back from that text.
            string reply = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, "Try again later").ToString();

            UniversalModel model = sessionManager.GetUniversalModel(reply);

            Assert.Equal(ErrorType.CONNECTION_TIMED_OUT, model.Error.ID);
            Assert.Equal("Try again later", model.Error.Message);
            Assert.Equal(ErrorType.CONNECTION_TIMED_OUT, sessionManager.GetError(reply).ID);
        }

        [Fact]
        public void OnlyConnectionErrorsKeepAnItemQueued()
        {
            // The three connection-type errors are cachable; the three other errors sampled are
            // not.
            Assert.True(ErrorHelper.IsCachableError(ErrorType.DEVICE_OFFLINE));
            Assert.True(ErrorHelper.IsCachableError(ErrorType.CONNECTION_TIMED_OUT));
            Assert.True(ErrorHelper.IsCachableError(ErrorType.SERVER_REQUEST_FAILED));
            Assert.False(ErrorHelper.IsCachableError(ErrorType.FEATURE_NOT_AVALIABLE_IN_OFFLINE_MODE));
            Assert.False(ErrorHelper.IsCachableError(ErrorType.WRONG_PASSWORD));
            Assert.False(ErrorHelper.IsCachableError(ErrorType.CANNOT_FINISH_FINISHED_FORM));
        }

        [Fact]
        public void PhotoListsReadBackWithTheirConverterInTheSettings()
        {
            // The converter is given in the settings for both the write and the read.
            var settings = new JsonSerializerSettings { Converters = { new PelnoTra.Converters.PhotoRecordCollectionConverter() } };
            var photos = new System.Collections.ObjectModel.ObservableCollection<PhotoRecord> { new PhotoRecord { Source = "pump.jpg" } };

            var read = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<PhotoRecord>>(JsonConvert.SerializeObject(photos, settings), settings);

            Assert.Equal("pump.jpg", Assert.Single(read).Source);
        }

        [Fact]
        public void FormSendsNeitherMarkersNorUntriggeredBranches()
        {
            // Builds a form element with branch marker names and trigger value 1, and returns the
            // response row it exposes.
            FormResponseData Row(long id, FormElementType type, string text, string begin = null, string end = null)
            {
                return new FormElement { ID = id, formElementTypeID = type, StringValue = text, BranchBeginMarkerName = begin, BranchEndMarkerName = end, BranchTriggerValue = 1 }.formResponseData;
            }

            FormResponseData question = Row(1, FormElementType.Yes_No, "Any damage?", "damage-begin", "damage-end");
            var formResponse = new FormResponse
            {
                ResponseData = new List<FormResponseData>
                {
                    question,
                    Row(2, FormElementType.BranchBeginMarker, "damage-begin"),
                    Row(3, FormElementType.TextArea, "Describe the damage"),
                    Row(4, FormElementType.BranchEndMarker, "damage-end"),
                    Row(5, FormElementType.SignatureField, "Signature"),
                }
            };

            // With BitValue 0 the branch is not triggered, so the filtered list drops both markers
            // and the text area between them, leaving 1 and 5.
            question.BitValue = 0;
            question.UpdateBranchIsTriggered();
            Assert.Equal(new long[] { 1, 5 }, formResponse.ResponseDataFiltered.Select(d => d.FormElementID));

            // With BitValue 1 only the two markers are dropped, and the text area 3 is kept.
            question.BitValue = 1;
            question.UpdateBranchIsTriggered();
            Assert.Equal(new long[] { 1, 3, 5 }, formResponse.ResponseDataFiltered.Select(d => d.FormElementID));
        }

        [Fact]
        public void NavigationFollowsRedirectsAndCarriesTheCustomer()
        {
            var start = new NavigationStateModel { URL = "getCheckPageEntities.php?userID=1", UserCustomer = new UserCustomer { ID = 23101 } };

            // Example: the start state carries customer 23101 and the redirect names equipment
            // 729, so the new state keeps both and takes the redirect's URL.
            NavigationStateModel redirected = NavigationStateModel.UpdateState(new UniversalModel { Redirect = "selectForm.php", Equipment = new Equipment { ID = 729 } }, start);
            Assert.True(redirected.IsRedirect);
            Assert.Equal("selectForm.php", redirected.URL);
            Assert.Equal(23101, redirected.UserCustomer.ID);
            Assert.Equal(729, redirected.Equipment.ID);

            var page = new DynamicPageEntity("Select form");
            // A reply holding a page entity ends the redirect and keeps equipment 729 from the
            // state before it.
            NavigationStateModel shown = NavigationStateModel.UpdateState(new UniversalModel { AllPageEntities = page }, redirected);
            Assert.False(shown.IsRedirect);
            Assert.Same(page, shown.DynamicPageEntity);
            Assert.Equal(729, shown.Equipment.ID);

            // A reply holding an error yields null instead of a new state.
            Assert.Null(NavigationStateModel.UpdateState(new UniversalModel { Error = ErrorHelper.GenerateError(ErrorType.DATA_NOT_CACHED) }, shown));
        }

        [Fact]
        public void OutboxItemLoadsItsObjectBack()
        {
            // PELNOTRA_DATA gets a fresh folder under the temp path only when the variable is
            // unset.
            if (Environment.GetEnvironmentVariable("PELNOTRA_DATA") == null)
            {
                Environment.SetEnvironmentVariable("PELNOTRA_DATA", Path.Combine(Path.GetTempPath(), "PelnoTra.Tests." + Guid.NewGuid().ToString("N")));
            }

            var note = new EquipmentNote { NumberFullName = "729: Toyota Caldina Car", Notes = "Windscreen chipped", EquipmentID = 729 };
            // The note is stored as its type name plus its JSON text, the two fields the item
            // needs to rebuild it.
            var item = new OutboxModel
            {
                User_ID = 42,
                OutboxObjectType = note.GetType().ToString(),
                OutboxObject = JsonConvert.SerializeObject(note)
            };
            Realm realm = Realm.GetInstance();
            realm.Write(() => realm.Add(item));

            // The item is looked up again by its ID through a Realm instance.
            OutboxModel stored = Realm.GetInstance().Find<OutboxModel>(item.ID);

            // The converted type name matches EquipmentNote's, LoadedObject rebuilds the note from
            // its JSON, and the new item starts at NOT_STARTED.
            Assert.Equal(typeof(EquipmentNote).ToString(), stored.OutboxObjectTypeConverted);
            var loaded = Assert.IsType<EquipmentNote>(stored.LoadedObject);
            Assert.Equal("Windscreen chipped", loaded.Notes);
            Assert.Equal(729, loaded.EquipmentID);
            Assert.Equal((int)OutboxStage.NOT_STARTED, stored.CurrentStage);
        }
    }
}
