namespace WhisperUI;
