/*
 * Plays a floating value effect for a UFO drop, and the pool type reuses these objects. Init
 * restarts the object, shows the value and schedules a path. With the defaults of 2.5 and 0.6, the
 * balance sound plays at 1.5 and Blow runs at 2.5, and the path disables the object 1.5 later.
 * Blow reports UfoDropTextShowDone for the player and bursts particles at the text's position.
 */
using TMPro;
using UnityEngine;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Anims;
using org.ElvoMex.Core.Path;

namespace RocketGame
{
    public class UFODropVFX : MonoBehaviourTool
    {
        [SerializeField] TextMeshProUGUI _valueText;
        [SerializeField] AxScriptableAnim _anima;
        [SerializeField] private float _lifetime = 2.5f;
        [Range(0f, 1f)]
        [SerializeField] private float _ratePlayAudioBalance = 0.6f;
        [SerializeField] ParticleSystem _blowPS;

        uint _player;

        public void Init(uint player, string value)
        {
            // Cancels a disable left pending by Blow on a reused instance, so it cannot hide the
            // new run.
            CancelInvoke("DisableThis");
            gameObject.SetActive(true);
            _anima.Play();
            _valueText.text = value;
            _player = player;

            Path = CPath.Create().Wait(_lifetime * _ratePlayAudioBalance).Action(() =>
            {
                Settings.Model.EventManager.Invoke("OnSoundManagerPlay", "ufo_balance");
            })
            .Wait(_lifetime * (1f - _ratePlayAudioBalance))
            .Action(Blow)
            .Wait(1.5f)
            .Action(DisableThis);

        }

        void Blow()
        {
            Settings.Model.EventManager.Invoke("UfoDropTextShowDone", _player);
            _blowPS.transform.position = _valueText.transform.position;
            _blowPS.Play();
            Invoke("DisableThis", 1.5f);
        }

        void DisableThis()
        {
            gameObject.SetActive(false);
        }
    }

    public class UFOVFXPool : ObjectPool<UFODropVFX> { }
}
