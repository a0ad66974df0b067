using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;

/// <summary>
/// Lazily created singleton that batches incoming Facebook requests into groups of the same type,
/// then deletes them and sends the replies, one group at a time.
/// </summary>
public class FBMessageResponder {
	
	private static FBMessageResponder _shared = null;
	
	public static FBMessageResponder shared {
		get {
			// Build an instance if it was not existent yet
			if (_shared == null) {
				_shared = new FBMessageResponder();
				// Init subscribes to user changes, so the instance has to be reached through this
				// property.
				_shared.Init();
			}
			
			return _shared;			
		}
	}
	
	private SingleTypeMessageResponder currentResponder;
	private List<SingleTypeMessageResponder> responderQueue = new List<SingleTypeMessageResponder>();
	
	/// <summary>
	/// Holds up to 20 messages that share the same messageType and additionalParameter, and sends
	/// them out as one reply.
	/// </summary>
	private class SingleTypeMessageResponder {
		public delegate void ResponderFinishedCallback(SingleTypeMessageResponder responder);
		private ResponderFinishedCallback finishedCallback;
		
		public List<BaklavaData.Message> messages = new List<BaklavaData.Message>();
		
		private BaklavaData.BaklavaMessageType messageType;
		private int? additionalParameter;
		private int deleteResponsesRequired = 0;
		
		private List<string> idsToSendTo = new List<string>();
		
		public SingleTypeMessageResponder() {
		}
		
		public bool AcceptsMessage(BaklavaData.Message message) {
			if (messages.Count == 0) {
				return true;
			} else if (messages.Count >= 20) {
				// only allow up to 20 requests in a single callback
				return false;
			} else {
				BaklavaData.Message firstMessage = messages[0];

				// additionalParameter is nullable, so two null parameters match, and a null never
				// matches a value.
				if (firstMessage.messageType == message.messageType && firstMessage.additionalParameter == message.additionalParameter) {
					return true;
				} else {
					return false;
				}
			}
		}
		
		public bool AddMessage(BaklavaData.Message message) {
			if (AcceptsMessage(message)) {
				if (messages.Count == 0) {
					messageType = message.messageType;
					additionalParameter = message.additionalParameter;
				}
				
				messages.Add(message);
				
				return true;
			}
			return false;
		}
		
		// deletes all the messages and then sends a request for each message
		public void Process(ResponderFinishedCallback callback) {
			// An empty group leaves deleteResponsesRequired at zero with no deletes, so
			// finishedCallback never fires and the queue stalls.
			finishedCallback = callback;

			deleteResponsesRequired = messages.Count;
			
			// delete all the requests - once all of them are deleted it will send an
			// actual facebook request
			foreach (BaklavaData.Message message in messages) {
				DeleteRequest request = new DeleteRequest();
				request.DeleteMessage(message, MessageDeleteCallback);
			}
		}
		
		// called for each message that is deleted.. and when the message deletion is not successful
		private delegate void DeleteMessageCallback(BaklavaData.Message message, bool success);
		
		// Sends a request to the user based on the final data we have.
		// Called when all messages have been deleted.
		private void SendActualRequest() {
			// default(BaklavaMessageType) marks a group with no set type, and such a group is not
			// answered; it finishes at once so the next group can start.
			if (messageType == BaklavaData.BaklavaMessageType.AppInvite || messageType == default(BaklavaData.BaklavaMessageType)) {
				// nothing to send back
				if (finishedCallback != null) {
					finishedCallback(this);
				}
			} else if (messageType == BaklavaData.BaklavaMessageType.LifeRequested) {
				string requestDataString = BaklavaData.DataFunctions.MessageStringFromMessageType(BaklavaData.BaklavaMessageType.LifeSent);
				
				FB.AppRequest("You have received a life", idsToSendTo.ToArray(), null, null, null, requestDataString, "Respond to request?", FacebookResponse);
			} else if (messageType == BaklavaData.BaklavaMessageType.RoadBlockPassRequested) {
				string requestDataString = BaklavaData.DataFunctions.MessageDataString(BaklavaData.BaklavaMessageType.RoadBlockPassSent, additionalParameter);
				
				FB.AppRequest("You have received a road pass", idsToSendTo.ToArray(), null, null, null, requestDataString, "Respond to request?", FacebookResponse);
			}
		}
				
		class DeleteRequest {
			private BaklavaData.Message messageToDelete;
			private DeleteMessageCallback finalCallback;
			
			public DeleteRequest() {
			}
			
			public void DeleteMessage(BaklavaData.Message message, DeleteMessageCallback callback) {
				messageToDelete = message;
				finalCallback = callback;
				
				System.Collections.Generic.Dictionary<string, string> formData = null;
				
				FB.API("/v2.3/" + message.messageId, Facebook.HttpMethod.DELETE, FacebookCallback, formData);
			}
			
			private void FacebookCallback(FBResult response) {
				var dict = Json.Deserialize(response.Text) as Dictionary<string, object>;

				object obj;
				// A response without a "success" key never calls finalCallback. That delete then
				// never counts down, and the group never finishes.
				if(dict.TryGetValue ("success", out obj)) {
					if (obj is Boolean) {
						if ((Boolean)obj == true) {
							if (finalCallback != null) {
								finalCallback(messageToDelete, true);
							}
						} else {
							if (finalCallback != null) {
								finalCallback(messageToDelete, false);
							}
						}
					} else if (obj is string) {
						// Facebook may return success as a bool or as the string "true", so both
						// forms are accepted.
						if ((string)obj == "true") {
							if (finalCallback != null) {
								finalCallback(messageToDelete, true);
							}
						} else {
							if (finalCallback != null) {
								finalCallback(messageToDelete, false);
							}
						}
					} else {
						if (finalCallback != null) {
							finalCallback(messageToDelete, false);
						}
					}
				}
			}
		}
		
		private void MessageDeleteCallback(BaklavaData.Message message, bool success) {
			// The count drops even on failure, so the group still completes when some deletes
			// fail.
			--deleteResponsesRequired;
			
			if (message != null) {
				if (success) {
					// Only senders whose requests were deleted get the reply.
					idsToSendTo.Add(message.fromPlayerId);
					
					message.messageCompletedProcessing = true;
					
					// receive the life or road pass if this was a life/roadpass sent message
					if (messageType == BaklavaData.BaklavaMessageType.LifeSent || messageType == BaklavaData.BaklavaMessageType.RoadBlockPassSent) {
						UserData.current.ReceiveLifeOrRoadBlockPassFromMessage(message);
					}
				} else {
					// A failed message is released so a later ProcessMessage can pick it up again.
					message.messageStartedProcessing = false;
				}
			}
			
			if (deleteResponsesRequired == 0) {
				if (messageType == BaklavaData.BaklavaMessageType.LifeSent || messageType == BaklavaData.BaklavaMessageType.RoadBlockPassSent) {
					// life requests do not need another request - they just locally give urself a life
					if (finishedCallback != null) {
						finishedCallback(this);
					}
				} else {
					SendActualRequest();
				}
			}
		}
		
		private void FacebookResponse(FBResult response) {
			// The dialog result is detected by substring, so any response text containing
			// "cancelled" marks the whole group.
			if (response.Text.Contains("cancelled")) {
				// tell these messages that they've been cancelled
				foreach (BaklavaData.Message message in messages) {
					message.messageCancelled = true;
				}
			}
			
			if (finishedCallback != null) {
				finishedCallback(this);
			}			
		}
	}
	
	private void StartNextResponder() {
		// Only one responder runs at a time, and the next one starts only after ResponderFinished.
		if (currentResponder == null && responderQueue.Count > 0) {
			currentResponder = responderQueue[0];
			
			responderQueue.RemoveAt(0);
			
			currentResponder.Process(ResponderFinished);
		}
	}
	
	private void ResponderFinished(SingleTypeMessageResponder responder) {
		// Callbacks from a responder dropped by a user change are ignored by this check.
		if (responder == currentResponder) {
			currentResponder = null;
			StartNextResponder();
		}
	}
	
	// called when starting the game
	public void ProcessMessages(List<BaklavaData.Message> messages) {
		if (messages != null && messages.Count > 0) {
			foreach (BaklavaData.Message message in messages) {
				ProcessMessage(message, true);
			}
			
			if (currentResponder == null) {
				StartNextResponder();
			}
		}
	}
		
	/// <summary>
	/// A message joins the first queued group that accepts it, so waiting groups are merged but the
	/// running group is never added to.
	/// </summary>
	public void ProcessMessage(BaklavaData.Message message, bool waitForMoreMessages = false) {
		bool addedToQueue = false;
		
		message.messageStartedProcessing = true;
		
		foreach (SingleTypeMessageResponder responder in responderQueue) {
			if (responder.AcceptsMessage(message)) {
				responder.AddMessage(message);
				addedToQueue = true;
				break;
			}
		}
		
		if (!addedToQueue) {
			SingleTypeMessageResponder newResponder = new SingleTypeMessageResponder();
			
			responderQueue.Add(newResponder);
			newResponder.AddMessage(message);
		}
		
		if (!waitForMoreMessages && currentResponder == null) {
			StartNextResponder();
		}
	}
	
	private void Init() {
		EventManager.OnCurrentUserChanged += OnCurrentUserChanged;
	}
	
	private void OnCurrentUserChanged() {
		// Clears only groups that have not started. The running responder still finishes and then
		// finds an empty queue.
		responderQueue.Clear();
	}
	
}
