/*
 * Rotating message banner that reads the Messages list from the model. Each time the round enters
 * its bet phase, it advances to the next message, closing the old text before opening the new one.
 * With no messages it hides the listed objects and clears the text. A separate pair of animations
 * follows whether the round is in its bet phase; the BetState property switches them so each plays
 * only on a real change.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketGame.UI.State;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace RocketGame.PilotCommon.UI
{
    public class GameMessages : ARocketStateBehaviour
    {
        [SerializeField] private TextSizeTools _tMessage;
        [SerializeField] private AxAnimBlend _openAnim;
        [SerializeField] private AxAnimBlend _closeAnim;
        [SerializeField] private AxAnim _betStateAnim;
        [SerializeField] private AxAnim _betStateAnimClose;
        [SerializeField] private List<GameObject> _enableGo;

        /// <summary>
        /// Starts at -1 so the first advance shows the first message.
        /// </summary>
        private int _currentMessageIndex = -1;
        private List<string> _messages = new();
        private string _targetText;
        private bool _betState;

        private bool BetState
        {
            get => _betState;
            set
            {
                if (value != _betState)
                {
                    if (value)
                    {
                        _betStateAnim.Play();
                        if (_betStateAnimClose != null)
                        {
                            _betStateAnimClose.Stop();
                        }
                    }
                    else
                    {
                        if (_betStateAnimClose != null)
                        {
                            _betStateAnimClose.Play();
                        }
                        _betStateAnim.Stop();
                    }
                    _betState = value;
                }
            }
        }

        public GameMessages()
        {
            AddStart(StartThis);
        }

        private void StartThis()
        {
            OnMessagesChanged();
            SetNextMessage();
            AutoBind("OnMessagesChanged",
                OnMessagesChanged
            );
        }

        private void OnMessagesChanged()
        {
            // Replacing the list does not reset the index; SetNextMessage wraps it back to 0 if
            // the new list is shorter.
            _messages = Model.GetList("Messages", new List<string>());
        }

        private void SetNextMessage()
        {
            if (_messages.Count == 0)
            {
                SetActiveGo(false);
                _tMessage.SetText("");
                return;
            }
            SetActiveGo(true);
            _currentMessageIndex++;
            if (_currentMessageIndex >= _messages.Count) _currentMessageIndex = 0;
            // When the next message equals the text already targeted, as with a single-message
            // list, nothing is animated and the text stays.
            if (_targetText != _messages[_currentMessageIndex]) ChangeMessage(_messages[_currentMessageIndex]);
        }

        private void ChangeMessage(string newMsg)
        {
            _closeAnim.Play();
            _targetText = newMsg;
            // The lambda reads _targetText when it runs, so the text shown is the latest target
            // even if another change arrived during the wait.
            Path = CPath.Create()
                .Wait(_closeAnim.Time)
                .Action(() =>
                {
                    _tMessage.SetText(_targetText);
                    _openAnim.Play();
                });
        }

        protected override void SetBetStatus()
        {
            SetNextMessage();
            BetState = true;
        }

        protected override void SetPlayStatus()
        {
            BetState = false;
        }

        protected override void SetLoseStatus()
        {
            BetState = false;
        }

        private void SetActiveGo(bool status)
        {
            foreach (var go in _enableGo) go.SetActive(status);
        }
    }
}
